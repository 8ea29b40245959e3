/*
 * Gives callers one shared instance that forwards start, stop and status queries to three exports
 * of the native eprivacymonitor library. The instance holds no state of its own, so all monitor
 * state lives in the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace ThinkKBDAddin.Entry.Agents
{
    internal class EPrivacyMonitorAgent
    {
        private static volatile EPrivacyMonitorAgent instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// Double-checked locking: the volatile field makes a published instance visible to other
        /// threads, and the second null test inside the lock stops two threads that both saw null
        /// from each creating one.
        /// </summary>
        public static EPrivacyMonitorAgent Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new EPrivacyMonitorAgent();
                    }
                }
                return instance;
            }
        }
        public bool StartMonitor()
        {
            return StartEPrivacyMonitor();
        }
        public bool EndMonitor()
        {
            return EndEPrivacyMonitor();
        }
        public bool IsMonitorRunning()
        {
            return IsEPrivacyMonitorRunning();
        }     
        /// <summary>
        /// The library is looked up only in the directory of this assembly, so it must be deployed
        /// next to it.
        /// </summary>
        [DllImport("eprivacymonitor", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        public static extern bool StartEPrivacyMonitor();
        [DllImport("eprivacymonitor", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        public static extern bool EndEPrivacyMonitor();
        [DllImport("eprivacymonitor", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        public static extern bool IsEPrivacyMonitorRunning();
    }
}
