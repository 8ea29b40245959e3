/*
 * Declares Win32 entry points for reading app package information, module strings and resources,
 * system metrics and the OS version. It also wraps two lookups into helpers that return managed
 * strings. Each import is limited to System32 so that a DLL of the same name elsewhere is not
 * loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AppSelWindow.Model
{
    internal static class NativeMethods
    {
        #region externs

        /// <summary>
        /// This import is private and is reached only through ExtractStringFromPRIFile.
        /// </summary>
        [DllImport("shlwapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);

        #region WindowsStoreHelper

        /// <summary>
        /// Returns a Win32 error code, which is 0 on success. The package-info handle it returns
        /// must later be passed to ClosePackageInfo.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32")]
        public static extern int OpenPackageInfoByFullName([MarshalAs(UnmanagedType.LPWStr)] string fullName, uint reserved, out IntPtr packageInfo);

        /// <summary>
        /// bufferLength is in and out: a buffer that is too small makes the call report the
        /// required size through it, so the call is usually made twice.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32")]
        public static extern int GetPackageApplicationIds(IntPtr pir, ref int bufferLength, byte[] buffer, out int count);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32")]
        public static extern int ClosePackageInfo(IntPtr pir);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.Dll")]
        public static extern short GetVersionEx(ref OSVERSIONINFO o);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, int dwFlags);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        public static extern IntPtr LoadBitmap(IntPtr hInstance, string lpBitmapName);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll")]
        public static extern IntPtr FindResource(IntPtr hModule, int lpName, int lpType);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint SizeofResource(IntPtr hModule, IntPtr hResInfo);

        #endregion

        #endregion

        #region definitions

        internal static string ExtractStringFromPRIFile(string pathToPRI, string resourceKey)
        {
            // The doubled braces are format escapes. For example, path C:\p\resources.pri and key
            // ms-resource:AppName give "@{C:\p\resources.pri? ms-resource:AppName}", the
            // indirect-string form that the shell resolves from the PRI file.
            string resourceToLoad = String.Format(@"@{{{0}? {1}}}", pathToPRI, resourceKey);
            StringBuilder outBuff = new StringBuilder(1024);
            // The result code is discarded, so the caller gets whatever text is in the buffer.
            // That is empty if nothing was written, and results are limited to 1024 characters.
            SHLoadIndirectString(resourceToLoad, outBuff, outBuff.Capacity, IntPtr.Zero);
            return outBuff.ToString();
        }

        public static string GetStringResource(IntPtr hModuleInstance, uint uiStringID)
        {
            // try to load string resource with no predefined buffer length
            StringBuilder stringBuffer = new StringBuilder(255);
            // The returned length is ignored. A string ID that is not in the module gives an empty
            // string, and a longer string is cut at the buffer size.
            LoadString(hModuleInstance, uiStringID, stringBuffer, stringBuffer.Capacity + 1);
            return stringBuffer.ToString();
        }

        #endregion
    }
}
