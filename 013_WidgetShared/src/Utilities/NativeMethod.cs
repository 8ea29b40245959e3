using System;
using System.Runtime.InteropServices;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Win32 calls and constants that the widget library, the widget host and the clipboard
    /// watcher use.
    /// </summary>
    public static class NativeMethod
    {
        public const int WM_SETTINGCHANGE = 0x001A;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_EXITSIZEMOVE = 0x0232;

        public const int SC_MINIMIZE = 0xF020;
        public const int SC_RESTORE = 0xF120;

        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_APPWINDOW = 0x00040000;

        /// <summary>
        /// Parent that makes a window message-only.
        /// </summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public enum PROCESS_DPI_AWARENESS
        {
            PROCESS_DPI_UNAWARE = 0,
            PROCESS_SYSTEM_DPI_AWARE = 1,
            PROCESS_PER_MONITOR_DPI_AWARE = 2
        }

        public enum PROCESS_INFORMATION_CLASS
        {
            ProcessPowerThrottling = 4
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        /// <summary>
        /// Lists the accounts of the machine into one buffer, which NetApiBufferFree releases.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetUserEnum(string serverName, int level, int filter, out IntPtr bufPtr, int prefMaxLen,
            out int entriesRead, out int totalEntries, out int resumeHandle);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);

        // Where a Windows library is missing (the program runs under Mono on another system),
        // these calls answer as a failed call does: E_NOTIMPL, or 0.
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        public static int SetProcessDpiAwareness(PROCESS_DPI_AWARENESS value)
        {
            try { return SetProcessDpiAwarenessNative(value); }
            catch(Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { return E_NOTIMPL; }
        }

        public static int GetWindowLong(IntPtr hWnd, int index)
        {
            try { return GetWindowLongNative(hWnd, index); }
            catch(Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { return 0; }
        }

        public static int SetWindowLong(IntPtr hWnd, int index, int newLong)
        {
            try { return SetWindowLongNative(hWnd, index, newLong); }
            catch(Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { return 0; }
        }

        [DllImport("shcore.dll", EntryPoint = "SetProcessDpiAwareness")]
        private static extern int SetProcessDpiAwarenessNative(PROCESS_DPI_AWARENESS value);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLongNative(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLongNative(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr child, IntPtr newParent);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AddClipboardFormatListener(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RemoveClipboardFormatListener(IntPtr hWnd);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetProcessInformation(IntPtr hProcess, PROCESS_INFORMATION_CLASS informationClass,
            IntPtr information, uint informationSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetPriorityClass(IntPtr hProcess, uint priorityClass);

        /// <summary>
        /// Without kernel32 (not Windows), the processor architecture (PROCESSOR_ARCHITECTURE_*),
        /// processor count and page size come from the runtime.
        /// </summary>
        public static void GetSystemInfo(ref SYSTEM_INFO systemInfo)
        {
            try
            {
                GetSystemInfoNative(ref systemInfo);
            }
            catch(Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                switch(RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X64: systemInfo.wProcessorArchitecture = 9; break;
                    case Architecture.Arm64: systemInfo.wProcessorArchitecture = 12; break;
                    case Architecture.Arm: systemInfo.wProcessorArchitecture = 5; break;
                    default: systemInfo.wProcessorArchitecture = 0; break;
                }
                systemInfo.dwNumberOfProcessors = (uint)Environment.ProcessorCount;
                systemInfo.dwPageSize = (uint)Environment.SystemPageSize;
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "GetSystemInfo")]
        private static extern void GetSystemInfoNative(ref SYSTEM_INFO systemInfo);

        [DllImport("psapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EmptyWorkingSet(IntPtr hProcess);
    }
}
