/*
 * Turns the shell's icon for a file path, or for a generic folder, into a managed Bitmap. GetIcon
 * calls SHGetFileInfo, copies the returned icon handle into a Bitmap and destroys the handle. If
 * the shell call fails, it uses the icon associated with the file instead.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Native.ShellIcon
{
    public static class ShellIcon
    {
        /// <summary>
        /// LargeIcon is 0, so the large size is chosen whenever SmallIcon is not set.
        /// </summary>
        [Flags]
        enum SHGFI
        {
            Icon = 0x000000100,
            DisplayName = 0x000000200,
            TypeName = 0x000000400,
            Attributes = 0x000000800,
            IconLocation = 0x000001000,
            ExeType = 0x000002000,
            SysIconIndex = 0x000004000,
            LinkOverlay = 0x000008000,
            Selected = 0x000010000,
            Attr_Specified = 0x000020000,
            LargeIcon = 0x000000000,
            SmallIcon = 0x000000001,
            OpenIcon = 0x000000002,
            ShellIconSize = 0x000000004,
            PIDL = 0x000000008,
            UseFileAttributes = 0x000000010,
            AddOverlays = 0x000000020,
            OverlayIndex = 0x000000040,
        }

        class Win32
        {
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            [DllImport("shell32.dll")]
            public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            [DllImport("User32.dll")]
            public static extern int DestroyIcon(IntPtr hIcon);
        }

        /// <summary>
        /// The shell reads these attributes only when UseFileAttributes is set. The path is then
        /// not looked up on disk.
        /// </summary>
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;

        public static Bitmap GetSmallFolderIcon()
        {
            // "folder" need not exist: UseFileAttributes makes the shell use the directory
            // attribute instead of inspecting the path.
            return GetIcon("folder", SHGFI.SmallIcon | SHGFI.UseFileAttributes, true);
        }
        public static Bitmap GetLargeFolderIcon()
        {
            return GetIcon("folder", SHGFI.UseFileAttributes, true);
        }
        public static Bitmap GetSmallIcon(string fileName)
        {
            // Without UseFileAttributes the shell inspects the real file, so fileName must point
            // to something that exists.
            return GetIcon(fileName, SHGFI.SmallIcon);
        }

        private static Bitmap GetIcon(string fileName, SHGFI flags, bool isFolder = false)
        {
            SHFILEINFO fileInfo = new SHFILEINFO();
            // SHGFI.Icon is ORed in on every call, so an icon handle is always requested even
            // when the flags passed in lack Icon.
            if (Win32.SHGetFileInfo(fileName, isFolder ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL,
                ref fileInfo, (uint)Marshal.SizeOf(fileInfo), (uint)SHGFI.Icon | (uint)flags) != IntPtr.Zero)
            {
                // Icon.FromHandle does not take ownership of the handle. ToBitmap copies the
                // pixels, so destroying the native handle afterwards leaves the Bitmap valid.
                Icon icon = Icon.FromHandle(fileInfo.hIcon);
                Icon tempIcon = (Icon)icon.Clone();
                Bitmap bmp = icon.ToBitmap();
                Win32.DestroyIcon(fileInfo.hIcon);
                icon.Dispose();
                tempIcon.Dispose();
                return bmp;
            }
            else
            {
                // ExtractAssociatedIcon throws if fileName does not name an existing file.
                using (Icon assocIcon = Icon.ExtractAssociatedIcon(fileName))
                {
                    return assocIcon.ToBitmap();//在找不到关联图标时取图标路径下的图标文件
                }
            }
        }

        /// <summary>
        /// Sequential layout mirroring the native structure. The display name holds 260 characters
        /// and the type name 80, and Marshal.SizeOf of this struct is passed as the size argument.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
    }
}
