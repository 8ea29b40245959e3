using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ThinkKBDAddin.Entry.Utils;
using ThinkKBDAddin.PayloadTypes;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Watches the driver's named events for the special keys (Fn lock, ePrivacy) and, on each,
    /// writes the new state as a settings list to a file in SpecialKeyFileDirectory, where the UI
    /// reads it: FnLock.json and PrivacyGuard.json.
    /// </summary>
    internal class SpecialKeyHelperAgent
    {
        private const uint WAIT_OBJECT_0 = 0;
        private const uint WAIT_FAILED = 0xFFFFFFFF;

        private static readonly object syncRoot = new object();
        private static volatile SpecialKeyHelperAgent instance;

        private Thread _monitorThread;
        private IntPtr _stopEvent = IntPtr.Zero;

        public static SpecialKeyHelperAgent Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SpecialKeyHelperAgent();
                    }
                }
                return instance;
            }
        }

        public string SpecialKeyFileDirectory { get; set; }

        public bool IsMonitorRunning()
        {
            return _monitorThread != null && _monitorThread.IsAlive;
        }

        public void StartMonitor()
        {
            _monitorThread = new Thread(MonitorProc) { IsBackground = true, Name = "SpecialKeyMonitor" };
            _monitorThread.Start();
        }

        public void EndMonitor()
        {
            Thread monitor = _monitorThread;
            if (monitor == null)
            {
                return;
            }
            if (_stopEvent != IntPtr.Zero)
            {
                RegistryHelper.SetEvent(_stopEvent);
            }
            monitor.Join(Constants.SystemChangeWaitEventTimeOut);
            _monitorThread = null;
        }

        private void MonitorProc()
        {
            IntPtr[] handles = new IntPtr[3];
            try
            {
                handles[0] = RegistryHelper.CreateEvent(IntPtr.Zero, false, false, Constants.EventNameFnLock);
                handles[1] = RegistryHelper.CreateEvent(IntPtr.Zero, false, false, Constants.EventNameEPrivacy);
                handles[2] = _stopEvent = RegistryHelper.CreateEvent(IntPtr.Zero, true, false, null);
                while (true)
                {
                    uint waitResult = RegistryHelper.WaitForMultipleObjects((uint)handles.Length, handles, false, (uint)Constants.SystemChangeWaitEventTimeOut);
                    if (waitResult == WAIT_OBJECT_0)
                    {
                        WriteFnLockState();
                    }
                    else if (waitResult == WAIT_OBJECT_0 + 1)
                    {
                        WritePrivacyGuardState();
                    }
                    else if (waitResult == WAIT_OBJECT_0 + 2 || waitResult == WAIT_FAILED)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SpecialKeyMonitor stopped: " + ex.Message);
            }
            finally
            {
                _stopEvent = IntPtr.Zero;
                foreach (IntPtr handle in handles)
                {
                    if (handle != IntPtr.Zero)
                    {
                        CloseHandle(handle);
                    }
                }
            }
        }

        private void WriteFnLockState()
        {
            FnStateAgent fnAgent = new FnStateAgent();
            if (fnAgent.GetFnState())
            {
                SettingList settings = new SettingList();
                settings.Items.Add(new Setting { key = KBDManagerContractConstants.Get.FnLock, value = fnAgent.FnLock.ToString() });
                WriteStateFile("FnLock.json", settings);
            }
        }

        private void WritePrivacyGuardState()
        {
            PrivacyGuardAgent pgAgent = new PrivacyGuardAgent();
            if (pgAgent.GetPrivacyGuardSettings())
            {
                SettingList settings = new SettingList();
                settings.Items.Add(new Setting { key = KBDManagerContractConstants.Get.PrivacyGuard, value = pgAgent.PrivacyGuard.ToString() });
                settings.Items.Add(new Setting { key = KBDManagerContractConstants.Get.PrivacyGuardOnPassword, value = pgAgent.PrivacyGuardOnPassword.ToString() });
                WriteStateFile("PrivacyGuard.json", settings);
            }
        }

        private void WriteStateFile(string fileName, SettingList settings)
        {
            string directory = SpecialKeyFileDirectory;
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, fileName), JsonConvert.SerializeObject(settings));
        }

        [DllImport("kernel32.dll", SetLastError = true), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
