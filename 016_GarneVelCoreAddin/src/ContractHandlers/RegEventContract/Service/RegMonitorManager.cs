/*
 * Keeps one RegMonitor per normalized path and view, and runs a single background thread that
 * waits on the events of all monitors. GetInstance creates a monitor, adds its event to the wait
 * map and sets StopEvent, so the thread rebuilds its handle list. On each loop the thread first
 * arms again any failed watches, then waits on the handles in batches and calls RefreshAndNotify
 * on whichever monitor was signalled. Stop only sets a flag, which is checked at the top of the
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evritra.VantageService.Utilities.LogUtil;

using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.StringUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract.Service
{
    public static class RegMonitorManager
    {
        static readonly ConcurrentDictionary<string, RegMonitor> RegistryMonitorMap;
        private static readonly ConcurrentDictionary<WaitHandle, RegMonitor> RegistryMonitorEventMap=new ConcurrentDictionary<WaitHandle, RegMonitor>();
        /// <summary>
        /// Setting this wakes the thread so it rebuilds its handle list; it does not end the
        /// thread.
        /// </summary>
        private static readonly AutoResetEvent StopEvent = new AutoResetEvent(false);
        private static bool _exit = false;
        /// <summary>
        /// Maps short and full hive names to the full name. Lookups happen after upper-casing.
        /// </summary>
        private static readonly Dictionary<string, string> RegistryKeyShortMaps;
        static RegMonitorManager()
        {
            RegistryMonitorMap = new ConcurrentDictionary<string, RegMonitor>();
            RegistryKeyShortMaps = new Dictionary<string, string>()
            {
                { "HKCR", "HKEY_CLASSES_ROOT" },
                { "HKCU", "HKEY_CURRENT_USER" },
                { "HKLM", "HKEY_LOCAL_MACHINE" },
                { "HKUS", "HKEY_USERS" },

                { "HKEY_CLASSES_ROOT", "HKEY_CLASSES_ROOT" },
                { "HKEY_CURRENT_USER", "HKEY_CURRENT_USER" },
                { "HKEY_LOCAL_MACHINE", "HKEY_LOCAL_MACHINE" },
                { "HKEY_USERS", "HKEY_USERS" },
            };
            AddinEnvironment.RequestKeepAlive();
            var thread = new Thread(MonitorThread) { Name = "RegistryBatchMonitor", IsBackground = true };
            thread.Start();
        }

        public static RegMonitor GetInstance(string regPath, bool is32BitView)
        {
            var fullPath = GetFullPath(regPath);
            // The key joins the full path and the view, for example
            // HKEY_LOCAL_MACHINE\SOFTWARE\X:True.
            string key = $"{fullPath}:{is32BitView}";
            // A lock per key, so that concurrent callers for the same key share one monitor.
            lock (StringLocker.GetLockObject(key))
            {
                if (!RegistryMonitorMap.ContainsKey(key))
                {
                    // RegMonitor takes a 64-bit flag, hence the negation.
                    var regMonitor = new RegMonitor(fullPath, !is32BitView);
                    RegistryMonitorMap[key] = regMonitor;
                    // The event map is filled before StopEvent is set, so the rebuilt list
                    // includes the new handle.
                    RegistryMonitorEventMap[regMonitor.NotifyEvent] = regMonitor;
                    RegMonitorManager.StopEvent.Set();
                }

                return RegistryMonitorMap[key];
            }
        }

        internal static void Stop()
        {
            _exit = true;
        }

        /// <summary>
        /// Upper-cases the whole path, accepts |, / and \ as separators and drops empty segments.
        /// For example, hklm/Software//X becomes HKEY_LOCAL_MACHINE\SOFTWARE\X. An empty or
        /// separator-only path throws at items[0].
        /// </summary>
        internal static string GetFullPath(string regPath)
        {
            var items = regPath.ToUpperInvariant().Replace('|', '\\').Replace('/', '\\').Split('\\').Where(item => item != string.Empty).ToArray();
            string hiveFullName;
            if (!RegistryKeyShortMaps.TryGetValue(items[0], out hiveFullName))
            {
                throw new ArgumentOutOfRangeException($"{items[0]} is not supported! Supported keys are {string.Join(",", RegistryKeyShortMaps.Keys)}");
            }

            items[0] = hiveFullName;
            return string.Join("\\", items);
        }

        private static void MonitorThread()
        {
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            while (!_exit)
            {
                foreach (var monitor in RegistryMonitorEventMap.Values)
                {
                    monitor.EnsureMonitoring();
                }

                waitHandles.Clear();
                waitHandles.AddRange(RegistryMonitorEventMap.Keys);
                // WaitAny accepts at most 64 handles, so the monitors are waited on in groups of
                // at most 63, each group together with StopEvent, sharing the overall timeout.
                const int batchSize = 63;
                // With 100 monitors there are 2 batches of 5000 ms each. With none, the start == 0
                // condition still runs one batch holding only StopEvent, which waits 10 s.
                int batchCount = Math.Max(1, (waitHandles.Count + batchSize - 1) / batchSize);
                var timeout = TimeSpan.FromMilliseconds(10000.0 / batchCount);
                for (int start = 0; start < waitHandles.Count || start == 0; start += batchSize)
                {
                    var batch = new List<WaitHandle> { RegMonitorManager.StopEvent };
                    batch.AddRange(waitHandles.Skip(start).Take(batchSize));
                    // Batches are waited on in turn. An event set in a later batch stays set until
                    // that batch's wait picks it up and resets it.
                    var index = WaitHandle.WaitAny(batch.ToArray(), timeout);
                    // Index 0 is StopEvent, which only triggers a rebuild of the list; WaitTimeout means
                    // no handle was signalled.
                    if (index == 0)
                    {
                        // Restarts the outer loop, which rebuilds the list so it includes newly
                        // added monitors.
                        break;
                    }

                    if (index != WaitHandle.WaitTimeout)
                    {
                        // The batch index maps straight to the handle, since StopEvent sits at
                        // position 0.
                        var key = batch[index];
                        RegMonitor regMonitor;
                        if (RegistryMonitorEventMap.TryGetValue(key, out regMonitor))
                        {
                            LogUtil.Logger.Info("Registry: " + regMonitor.RegPath + " changed!");
                            regMonitor.RefreshAndNotify();
                        }
                    }
                }
            }
        }
    }
}
