/*
 * Declares the Win32 functions this code calls through P/Invoke. From user32 it takes window focus
 * and enabling plus keyboard layout lookup, and from Shcore the process DPI awareness. From
 * kernel32 it takes dynamic library loading and long path expansion. Each import is limited to the
 * System32 search path, so its DLL is loaded only from the system directory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ThinkKBDAddin.Entry
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool EnableWindow(IntPtr hWnd, Boolean bEnable);

        /// <summary>
        /// Takes a PROCESS_DPI_AWARENESS value, such as a DpiAwareness value cast to int, and
        /// returns an HRESULT. It fails once the process's awareness has already been set.
        /// </summary>
        [DllImport("Shcore.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern Int32 SetProcessDpiAwareness(Int32 PROCESS_DPI_AWARENESS);

        [DllImport("user32.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// An idThread of 0 asks for the layout of the calling thread.
        /// </summary>
        [DllImport("user32.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", SetLastError = true)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// GetProcAddress takes an ANSI export name, hence CharSet.Ansi, while LoadLibrary is
        /// Unicode. SetLastError lets Marshal.GetLastWin32Error report why either call failed.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Returns the length written, or the buffer size needed when longPath is too small, or 0
        /// on failure. SetLastError is false, so no Win32 error code is kept.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetLongPathName(
        [MarshalAs(UnmanagedType.LPWStr)]
        string path,
        [MarshalAs(UnmanagedType.LPWStr)]
        StringBuilder longPath,
        int longPathLength
        );
    }
}
