namespace SmartPerformanceUserAddin.Service
{
    using Evritra.VantageService.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Helper class for get disklabel via disk path.
    /// </summary>
    public static class DiskPathManager
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out IntPtr ppszName);

        [DllImport("ole32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern void CoTaskMemFree(IntPtr ptr);

        /// <summary>
        /// Gets the disk label based on the given folder path.
        /// </summary>
        /// <param name="folder">The folder path.</param>
        /// <returns>The disk label.</returns>
        public static string GetDiskLabel(string folder)
        {
            try
            {
                // Callers pass a drive letter, or a full folder path in this add-in. Example: "C"
                // gives "C:\\". A full path is cut to the text before ':' first, so it gives the
                // root of its drive.
                return GetDriveLabel(folder.Split(':')[0] + ":\\");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the all disk labels.
        /// </summary>
        /// <returns>The Dictionary which key is drive letter, value is disk label.</returns>
        public static Dictionary<string, string> GetAllDriveLabels()
        {
            Dictionary<string, string> diskLabels = new Dictionary<string, string>();

            // Drive strings look like "C:\\"; the text before ':' is the dictionary key.
            var diskPaths = Environment.GetLogicalDrives();
            foreach (var diskPath in diskPaths)
            {
                string drive = diskPath.Split(':')[0];
                try
                {
                    string label = GetDriveLabel(diskPath);
                    // Any error for one drive records an empty label, so one bad drive never stops
                    // the rest.
                    diskLabels.Add(drive, label);
                }
                catch
                {
                    diskLabels.Add(drive, string.Empty);
                }
            }

            return diskLabels;
        }

        /// <summary>
        /// The SIGDN.
        /// </summary>
        private enum SIGDN : uint
        {
            NORMALDISPLAY = 0x00000000,
            PARENTRELATIVEPARSING = 0x80018001,
            PARENTRELATIVEFORADDRESSBAR = 0x8001c001,
            DESKTOPABSOLUTEPARSING = 0x80028000,
            PARENTRELATIVEEDITING = 0x80031001,
            DESKTOPABSOLUTEEDITING = 0x8004c000,
            FILESYSPATH = 0x80058000,
            URL = 0x80068000,
        }

        /// <summary>
        /// Gets the specified disk label.
        /// </summary>
        /// <param name="drivePath">The specified disk path.</param>
        /// <returns>The disk label.</returns>
        public static string GetDriveLabel(string drivePath)
        {
            IntPtr pidl = IntPtr.Zero;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The parsed item-ID list and the returned name are allocated by the shell; the
                // finally block frees both with CoTaskMemFree.
                int hr = SHParseDisplayName(drivePath, IntPtr.Zero, out pidl, 0, out _);
                if (hr != 0)
                {
                    // A failing HRESULT is turned into an exception that callers catch, so the
                    // finally block still frees what was allocated.
                    Marshal.ThrowExceptionForHR(hr);
                }

                hr = SHGetNameFromIDList(pidl, SIGDN.NORMALDISPLAY, out ptr);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                string displayName = Marshal.PtrToStringAuto(ptr) ?? string.Empty;

                //// we replace the diskpath string, so that we could get only disk label
                if (displayName.StartsWith(drivePath.Substring(0, 2)))
                {
                    displayName = displayName.Substring(drivePath.Length).Trim();
                }

                // Removes every parenthesised part, such as a drive letter shown as "(C:)",
                // leaving only the label text.
                return Regex.Replace(displayName, @"\s*\([^)]*\)", string.Empty).Trim();
            }
            finally
            {
                if (pidl != IntPtr.Zero)
                {
                    CoTaskMemFree(pidl);
                }

                if (ptr != IntPtr.Zero)
                {
                    CoTaskMemFree(ptr);
                }
            }
        }
    }
}
