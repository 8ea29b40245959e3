/*
 * Gathers Win32 registry and event declarations together with one managed helper, IsRegPathExist.
 * The constants and flag enums match parameters of the imported functions: RegOpenKeyEx takes
 * RegOption and RegSAM, and RegNotifyChangeKeyValue takes the REG_NOTIFY_CHANGE_* filter bits and
 * an event handle from CreateEvent. The wait functions take a timeout such as INFINITE.
 * IsRegPathExist, called by HotkeyVOIPAgent, reports only whether a subkey can be opened in the
 * 64-bit view of HKLM or HKCU.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace ThinkKBDAddin.Entry.Utils
{
    public static class RegistryHelper
    {
        #region Win32API
        /// <summary>
        /// Timeout that makes WaitForSingleObject and WaitForMultipleObjects wait with no limit.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Predefined root-key handle value for the UInt32 hKey parameter of RegCreateKey and
        /// RegOpenKeyEx.
        /// </summary>
        public static uint HKEY_LOCAL_MACHINE = 0x80000002;

        /// <summary>
        /// Bits for the notifyFilter argument of RegNotifyChangeKeyValue; they can be OR-ed, e.g.
        /// NAME | LAST_SET = 0x5 reports both subkey and value changes.
        /// </summary>
        public static int REG_NOTIFY_CHANGE_NAME = 0x00000001;
        public static int REG_NOTIFY_CHANGE_ATTRIBUTES = 0x00000002;
        public static int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        public static int REG_NOTIFY_CHANGE_SECURITY = 0x00000008;

        [Flags]
        public enum RegOption
        {
            NonVolatile = 0x00000000,
            Volatile = 0x00000001,
            CreateLink = 0x00000002,
            BackupRestore = 0x00000004,
            OpenLink = 0x00000008
        }

        /// <summary>
        /// Access rights for RegOpenKeyEx; WOW64_64Key or WOW64_32Key is OR-ed with a right to pick
        /// the registry view, e.g. Read | WOW64_64Key = 0x00020119.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        [DllImport("kernel32.dll", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr SetEvent(IntPtr lpEventAttributes);

        /// <summary>
        /// With asynchronous true the call returns at once, and hEvent is signalled on a change,
        /// which the wait functions then observe; the return value is a Win32 error code, 0 on
        /// success.
        /// </summary>
        [DllImport("Advapi32.dll"), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("Advapi32.dll"), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegCreateKey(UInt32 hKey, String lpSubKey, ref IntPtr phkResult);

        [DllImport("advapi32.dll"), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegOpenKeyEx(UInt32 hKey, string lpSubKey, RegOption dwOptions, RegSAM samDesired, ref IntPtr phkResult);  

        [DllImport("kernel32.dll", SetLastError = true), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = false), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);
        #endregion

        public static bool IsRegPathExist(string path, RegistryKeyType registryType)
        {
            bool isRegPathExist = false;
            try
            {
                RegistryKey baseKey;
                if(registryType == RegistryKeyType.LocalMachine)
                {
                    // The 64-bit view is always opened, so the lookup does not depend on whether
                    // the process itself is 32- or 64-bit.
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                }
                // Only the opened subkey is disposed. A path exists when OpenSubKey returns
                // non-null; a key that exists but cannot be opened for reading throws and is
                // reported as absent.
                using (RegistryKey subpath = baseKey.OpenSubKey(path))
                {
                    if (subpath != null)
                    {
                        isRegPathExist = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged at Info level and give false, the same answer as a missing
                // path.
                LogUtil.Logger.Info("IsRegPathExist Error: " + exception.Message);
            }
            return isRegPathExist;
        }

        /// <summary>
        /// Selects the root hive in IsRegPathExist: LocalMachine picks HKLM, and any other value
        /// picks HKCU.
        /// </summary>
        public enum RegistryKeyType
        {
            CurrentUser = 0,
            LocalMachine = 0x1
        }
    }
}
