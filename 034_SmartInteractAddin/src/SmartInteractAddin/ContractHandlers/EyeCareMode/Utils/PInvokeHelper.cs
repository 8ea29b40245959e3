/*
 * Declares Win32 constants, enums and P/Invoke signatures for watching registry keys and waiting
 * on event handles. With these APIs, a key is opened with RegOpenKeyEx under a predefined root and
 * given an access mask. RegNotifyChangeKeyValue is then armed with an event from CreateEvent and a
 * set of notify filter bits, and asynchronous mode makes it signal that event on a change. A
 * thread blocks in WaitForSingleObject or WaitForMultipleObjects, and RegCloseKey releases the key
 * afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    [SuppressMessage("", "SA1600", Justification = "Considered as part of internal functions")]
    [SuppressMessage("", "SA1307", Justification = "Considered as part of internal functions")]
    [ExcludeFromCodeCoverage]
    public static class PInvokeHelper
    {
        /// <summary>
        /// Passed as dwMilliseconds, this makes the wait calls block with no timeout.
        /// </summary>
        public const UInt32 INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Predefined root keys are kept as uint because the RegOpenKeyEx signature here takes hKey
        /// as uint rather than IntPtr.
        /// </summary>
        public static uint HKEY_CURRENT_USER = 0x80000001;
        public static uint HKEY_LOCAL_MACHINE = 0x80000002;
        /// <summary>
        /// These notify filter bits can be ORed together. For example, NAME | LAST_SET gives 0x5,
        /// which reports subkeys being added or deleted as well as value changes.
        /// </summary>
        public static int REG_NOTIFY_CHANGE_NAME = 0x00000001;
        public static int REG_NOTIFY_CHANGE_ATTRIBUTES = 0x00000002;
        public static int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        public static int REG_NOTIFY_CHANGE_SECURITY = 0x00000008;

        /// <summary>
        /// Option bits passed as dwOptions to RegOpenKeyEx; NonVolatile is 0, meaning no option is
        /// set.
        /// </summary>
        public enum RegOption
        {
            NonVolatile = 0x00000000,
            Volatile = 0x00000001,
            CreateLink = 0x00000002,
            BackupRestore = 0x00000004,
            OpenLink = 0x00000008,
        }

        /// <summary>
        /// Access rights combine as flags. Read and Execute are the same value, 0x20019, which
        /// already contains Notify (0x10), so a key opened for Read can be passed to
        /// RegNotifyChangeKeyValue. WOW64_Res (0x300) is the union of the two registry view bits,
        /// so it serves as a mask rather than a request.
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
            AllAccess = 0x000F003F,
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms682396(v=vs.85).aspx
        /// HANDLE CreateEvent(
        /// LPSECURITY_ATTRIBUTES lpEventAttributes,
        /// BOOL                  bManualReset,
        /// BOOL                  bInitialState,
        /// LPCTSTR               lpName
        /// );
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms687025(v=vs.85).aspx
        /// WAIT_OBJECT_0
        /// DWORD WaitForMultipleObjects(
        /// _In_ DWORD  nCount,
        /// _In_ const HANDLE *lpHandles,
        /// _In_ BOOL   bWaitAll,
        /// _In_ DWORD  dwMilliseconds
        /// );
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms687032(v=vs.85).aspx
        /// DWORD WaitForSingleObject(
        ///   _In_ HANDLE hHandle,
        ///   _In_ DWORD  dwMilliseconds
        ///  );
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724892(v=vs.85).aspx
        /// LSTATUS RegNotifyChangeKeyValue(
        ///   _In_	  HKEY   hKey,
        ///   _In_	  BOOL   bWatchSubtree,
        ///   _In_	  DWORD  dwNotifyFilter,
        ///   _In_opt_   HANDLE hEvent,
        ///   _In_	  BOOL   fAsynchronous
        ///  );
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = false)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx
        /// LSTATUS RegOpenKeyEx(
        ///   _In_	 HKEY    hKey,
        ///   _In_opt_   LPCTSTR lpSubKey,
        ///   _In_	 DWORD   ulOptions,
        ///   _In_	 REGSAM   samDesired,
        ///   _Out_	 PHKEY	   phkResult
        ///  );
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int RegOpenKeyEx(uint hKey, string lpSubKey, RegOption dwOptions, RegSAM samDesired, ref IntPtr phkResult);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724837(v=vs.85).aspx
        /// LSTATUS RegCloseKey(
        ///  _In_ HKEY hKey
        /// );
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int RegCloseKey(IntPtr hKey);
    }
}
