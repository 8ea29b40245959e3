using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// Watches a registry key, named by its full path ("HKEY_CURRENT_USER\..."), and raises RegChanged
    /// (with that path) on its own worker thread whenever the key's values change (and, with
    /// WatchSubTree, its subkeys and theirs). It compares snapshots of the key taken every
    /// PollInterval, so it works on any registry, Mono's too. A key that is missing counts as empty.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private readonly string _keyPath;
        private readonly bool _is64BitView;
        private readonly object _lock = new object();
        private ManualResetEvent _stopEvent;
        private Thread _thread;

        public RegistryMonitor(string fullKeyPath, bool is64BitView)
        {
            _keyPath = fullKeyPath;
            _is64BitView = is64BitView;
        }

        public event EventHandler<string> RegChanged;

        public bool WatchSubTree { get; set; }

        public TimeSpan PollInterval { get; set; } = TimeSpan.FromMilliseconds(200);

        public bool IsMonitoring => _thread != null;

        public void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                {
                    return;
                }
                var stopEvent = new ManualResetEvent(false);
                string first = Snapshot();
                _stopEvent = stopEvent;
                _thread = new Thread(() => Watch(stopEvent, first)) { IsBackground = true, Name = "RegistryMonitor" };
                _thread.Start();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_thread == null)
                {
                    return;
                }
                _stopEvent.Set();
                if (_thread != Thread.CurrentThread)
                {
                    _thread.Join();
                }
                _stopEvent.Dispose();
                _stopEvent = null;
                _thread = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Watch(WaitHandle stopEvent, string last)
        {
            while (!stopEvent.WaitOne(PollInterval))
            {
                string current = Snapshot();
                if (current == last)
                {
                    continue;
                }
                last = current;
                try
                {
                    RegChanged?.Invoke(this, _keyPath);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"RegistryMonitor {_keyPath}: handler failed: {ex.Message}");
                }
            }
        }

        private string Snapshot()
        {
            try
            {
                int split = _keyPath.IndexOf('\\');
                string hiveName = split < 0 ? _keyPath : _keyPath.Substring(0, split);
                RegistryHive hive;
                switch (hiveName.ToUpperInvariant())
                {
                    case "HKEY_LOCAL_MACHINE": case "HKLM": hive = RegistryHive.LocalMachine; break;
                    case "HKEY_CURRENT_USER": case "HKCU": hive = RegistryHive.CurrentUser; break;
                    case "HKEY_USERS": case "HKU": hive = RegistryHive.Users; break;
                    case "HKEY_CLASSES_ROOT": case "HKCR": hive = RegistryHive.ClassesRoot; break;
                    case "HKEY_CURRENT_CONFIG": hive = RegistryHive.CurrentConfig; break;
                    default: throw new ArgumentException("unknown hive in " + _keyPath);
                }
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, _is64BitView ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey key = split < 0 ? root.OpenSubKey(string.Empty) : root.OpenSubKey(_keyPath.Substring(split + 1)))
                {
                    return Snapshot(key);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"RegistryMonitor {_keyPath}: {ex.Message}");
                return null;
            }
        }

        private string Snapshot(RegistryKey key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            var parts = new List<string>();
            foreach (string name in key.GetValueNames().OrderBy(n => n, StringComparer.Ordinal))
            {
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                parts.Add(name + "=" + (value is Array array ? string.Join(",", array.Cast<object>()) : value));
            }
            if (WatchSubTree)
            {
                foreach (string sub in key.GetSubKeyNames().OrderBy(n => n, StringComparer.Ordinal))
                {
                    using (RegistryKey subKey = key.OpenSubKey(sub))
                    {
                        parts.Add("[" + sub + "]" + Snapshot(subKey));
                    }
                }
            }
            return string.Join("\n", parts);
        }
    }
}
