using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Tests
{
    // Registry values that a test sets and that other tests read too (the SMBIOS values the host
    // fills, the engine's preferences, the user's language): Dispose puts each back as the test
    // found it, and deletes again a key that was not there. Keys are opened writable: Mono's
    // registry drops a key that another thread (an engine's) holds open for reading when an equal
    // key is closed.
    internal sealed class FoundRegistryValues : IDisposable
    {
        private readonly Stack<Action> putBack = new Stack<Action>();

        public void Set(RegistryKey hive, string key, string name, object value)
        {
            using (RegistryKey found = hive.OpenSubKey(key, true))
            {
                if (found == null)
                {
                    putBack.Push(() => hive.DeleteSubKeyTree(key, false));
                }
            }
            using (RegistryKey k = hive.CreateSubKey(key))
            {
                object old = k.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind kind = old == null ? RegistryValueKind.Unknown : k.GetValueKind(name);
                putBack.Push(() =>
                {
                    using (RegistryKey back = hive.OpenSubKey(key, true))
                    {
                        if (back == null)
                        {
                            return;
                        }
                        if (old == null)
                        {
                            back.DeleteValue(name, false);
                        }
                        else
                        {
                            back.SetValue(name, old, kind);
                        }
                    }
                });
                k.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            while (putBack.Count > 0)
            {
                putBack.Pop()();
            }
        }
    }
}
