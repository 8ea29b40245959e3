/*
 * Holds the Win32 window-lookup imports and the registry paths and value names shared by the
 * addin. AddinEntry reads the day-gating timestamps under REGKEY_HEARTBEAT_ADDIN and probes the
 * four uninstall paths under the 32-bit HKLM view to detect the app; the fields are mutable public
 * statics, so any change is seen by every reader.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceSettingsHeartbeatAddin
{
    class Helper
    {
        /// <summary>
        /// Both imports load user32 only from System32, which narrows the DLL search path.
        /// </summary>
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
        /// <summary>
        /// Parent key under HKCU for the per-task timestamp values named below, each stored as
        /// QWORD Unix-epoch seconds.
        /// </summary>
        public static string REGKEY_HEARTBEAT_ADDIN = @"SOFTWARE\\Evritra\\VantageService\\AddinData\\DeviceSettingsHeartbeatAddin";
        public static string REGVAL_LAST_HEARTBEAT_METRIC_TIME = "LastHeartbeatTimeEx";
        public static string REGVAL_LAST_BAIYING_HEARTBEAT_TIME = "LastBaiyingHeartbeatTime";
        public static string REGVAL_LAST_CHECK_ROUTECAP_TIME = "LastCheckRouteCapTime";
        public static string REGVAL_LAST_MENU_UPDATE_TIME = "LastMenuUpdateTime";
        public static string REGVAL_LAST_BATTERYDATA_COLLECTION_TIME = "LastBatteryDataCollectionTime";
        /// <summary>
        /// Uninstall key paths relative to HKLM; the presence of any one of them counts as
        /// installed.
        /// </summary>
        public static string REGVAL_BAIYING_DAAS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1";
        public static string REGVAL_BAIYING_MOBILE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1";
        public static string REGVAL_BAIYING_PRELOAD = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1";
        public static string REGVAL_BAIYING_OFFICIAL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1";
        public static string REGKEY_SMARTINTERACTADDIN_ADDIN_ECM = @"Software\\Evritra\\VantageService\\AddinData\\SmartInteractAddin\\ECM";
        public static string regECM5XUpgradeDone = "ECM5XUpgradeDone";
        public static string regDiscoveryToastLabel = "DiscoveryToast";

    }

}
