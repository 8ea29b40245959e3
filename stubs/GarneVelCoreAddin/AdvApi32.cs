// Stand-in for Vanara.PInvoke.AdvApi32 (the Windows registry functions of advapi32.dll; Vanara's
// AdvApi32 package is not served here). Only the members that GarneVelCoreAddin calls. Keys are
// opened for real in the registry that Mono keeps (Microsoft.Win32.Registry); a handle given out
// is a number that this class maps back to its key. RegNotifyChangeKeyValue watches the key by
// comparing snapshots of its values (and subkeys) and signals the event once on a change, as the
// one-shot Windows notification does. Mono's registry fails a read (NullReferenceException, or an
// IOException "marked for deletion") while another thread opens or closes the same key, so the
// watches read one at a time and make a read that failed so again: a Windows watch does not end
// because someone else read the key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke
{
    public static class AdvApi32
    {
        [Flags]
        public enum RegOpenOptions : uint { REG_OPTION_NON_VOLATILE = 0, REG_OPTION_VOLATILE = 1, REG_OPTION_CREATE_LINK = 2, REG_OPTION_BACKUP_RESTORE = 4, REG_OPTION_OPEN_LINK = 8 }

        [Flags]
        public enum REGSAM : uint
        {
            KEY_QUERY_VALUE = 0x0001, KEY_SET_VALUE = 0x0002, KEY_CREATE_SUB_KEY = 0x0004, KEY_ENUMERATE_SUB_KEYS = 0x0008,
            KEY_NOTIFY = 0x0010, KEY_CREATE_LINK = 0x0020, KEY_WOW64_64KEY = 0x0100, KEY_WOW64_32KEY = 0x0200,
            KEY_READ = 0x20019, KEY_WRITE = 0x20006, KEY_ALL_ACCESS = 0xF003F
        }

        [Flags]
        public enum RegNotifyChangeFilter : uint { REG_NOTIFY_CHANGE_NAME = 1, REG_NOTIFY_CHANGE_ATTRIBUTES = 2, REG_NOTIFY_CHANGE_LAST_SET = 4, REG_NOTIFY_CHANGE_SECURITY = 8, REG_NOTIFY_THREAD_AGNOSTIC = 0x10000000 }

        private static readonly ConcurrentDictionary<IntPtr, string> OpenKeys = new ConcurrentDictionary<IntPtr, string>();
        private static readonly object SnapshotLock = new object();
        private static long _nextHandle = 0x1000;

        public static Win32Error RegOpenKeyEx(HKEY hKey, string lpSubKey, RegOpenOptions ulOptions, REGSAM samDesired, out SafeRegistryHandle phkResult)
        {
            phkResult = new SafeRegistryHandle(IntPtr.Zero, false);
            var path = PathOf(hKey);
            if (path == null) return Win32Error.ERROR_INVALID_HANDLE;
            if (!string.IsNullOrEmpty(lpSubKey)) path += "\\" + lpSubKey;
            using (var key = Open(path))
            {
                if (key == null) return Win32Error.ERROR_FILE_NOT_FOUND;
            }
            var handle = new IntPtr(Interlocked.Increment(ref _nextHandle));
            OpenKeys[handle] = path;
            phkResult = new SafeRegistryHandle(handle, false);
            return Win32Error.ERROR_SUCCESS;
        }

        public static Win32Error RegQueryValueEx(HKEY hKey, string lpValueName, IntPtr lpReserved, out REG_VALUE_TYPE lpType, IntPtr lpData, ref uint lpcbData)
        {
            lpType = REG_VALUE_TYPE.REG_NONE;
            using (var key = Open(PathOf(hKey)))
            {
                if (key == null) return Win32Error.ERROR_INVALID_HANDLE;
                if (!key.GetValueNames().Contains(lpValueName ?? string.Empty)) return Win32Error.ERROR_FILE_NOT_FOUND;
                switch (key.GetValueKind(lpValueName))
                {
                    case RegistryValueKind.String: lpType = REG_VALUE_TYPE.REG_SZ; break;
                    case RegistryValueKind.ExpandString: lpType = REG_VALUE_TYPE.REG_EXPAND_SZ; break;
                    case RegistryValueKind.DWord: lpType = REG_VALUE_TYPE.REG_DWORD; break;
                    case RegistryValueKind.QWord: lpType = REG_VALUE_TYPE.REG_QWORD; break;
                    case RegistryValueKind.MultiString: lpType = REG_VALUE_TYPE.REG_MULTI_SZ; break;
                    default: lpType = REG_VALUE_TYPE.REG_BINARY; break;
                }
                return Win32Error.ERROR_SUCCESS;
            }
        }

        public static Win32Error RegNotifyChangeKeyValue(HKEY hKey, bool bWatchSubtree, RegNotifyChangeFilter dwNotifyFilter, HEVENT hEvent, bool fAsynchronous)
        {
            var path = PathOf(hKey);
            if (path == null || hEvent.IsNull) return Win32Error.ERROR_INVALID_HANDLE;
            var first = WatchedSnapshot(path, bWatchSubtree);
            var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle((IntPtr)hEvent, false) };
            Task.Run(() =>
            {
                while (OpenKeys.ContainsKey((IntPtr)hKey))
                {
                    Thread.Sleep(200);
                    if (WatchedSnapshot(path, bWatchSubtree) != first)
                    {
                        try { waitHandle.Set(); } catch (ObjectDisposedException) { }
                        return;
                    }
                }
            });
            return Win32Error.ERROR_SUCCESS;
        }

        private static string PathOf(HKEY hKey)
        {
            if (hKey == HKEY.HKEY_CLASSES_ROOT) return "HKEY_CLASSES_ROOT";
            if (hKey == HKEY.HKEY_CURRENT_USER) return "HKEY_CURRENT_USER";
            if (hKey == HKEY.HKEY_LOCAL_MACHINE) return "HKEY_LOCAL_MACHINE";
            if (hKey == HKEY.HKEY_USERS) return "HKEY_USERS";
            if (hKey == HKEY.HKEY_CURRENT_CONFIG) return "HKEY_CURRENT_CONFIG";
            return OpenKeys.TryGetValue((IntPtr)hKey, out var path) ? path : null;
        }

        private static RegistryKey Open(string path)
        {
            if (path == null) return null;
            var pos = path.IndexOf('\\');
            var hive = pos < 0 ? path : path.Substring(0, pos);
            RegistryKey root;
            switch (hive)
            {
                case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
                case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
                case "HKEY_USERS": root = Registry.Users; break;
                case "HKEY_CURRENT_CONFIG": root = Registry.CurrentConfig; break;
                default: return null;
            }
            return pos < 0 ? root : root.OpenSubKey(path.Substring(pos + 1));
        }

        private static string WatchedSnapshot(string path, bool subtree)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    lock (SnapshotLock)
                    {
                        return Snapshot(path, subtree);
                    }
                }
                catch (Exception e) when (attempt < 10 && (e is NullReferenceException || e is System.IO.IOException))
                {
                    Thread.Sleep(1);
                }
            }
        }

        private static string Snapshot(string path, bool subtree)
        {
            using (var key = Open(path))
            {
                if (key == null) return null;
                var parts = new List<string>();
                foreach (var name in key.GetValueNames().OrderBy(n => n))
                {
                    var value = key.GetValue(name);
                    parts.Add(name + "=" + (value is Array a ? string.Join(",", a.Cast<object>()) : value));
                }
                foreach (var sub in key.GetSubKeyNames().OrderBy(n => n))
                {
                    parts.Add("[" + sub + "]" + (subtree ? Snapshot(path + "\\" + sub, true) : string.Empty));
                }
                return string.Join("\n", parts);
            }
        }
    }
}
