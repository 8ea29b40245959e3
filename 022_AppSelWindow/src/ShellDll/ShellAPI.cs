using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ShellDll
{
    /// <summary>
    /// Shell calls and flags for walking the Start-menu folders, and icons read from the system's
    /// resource libraries.
    /// </summary>
    public static class ShellAPI
    {
        public static readonly Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

        const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        const uint IMAGE_BITMAP = 0;
        const uint IMAGE_ICON = 1;
        const uint LR_DEFAULTSIZE = 0x00000040;

        /// <summary>
        /// Shell special folders.
        /// </summary>
        public enum CSIDL
        {
            STARTMENU = 0x000b,
            COMMON_STARTMENU = 0x0016
        }

        [Flags]
        public enum SHCONTF
        {
            FOLDERS = 0x0020,
            NONFOLDERS = 0x0040,
            INCLUDEHIDDEN = 0x0080
        }

        [Flags]
        public enum SFGAO : uint
        {
            FOLDER = 0x20000000,
            CONTENTSMASK = 0x80000000
        }

        [Flags]
        public enum SHGNO
        {
            NORMAL = 0x0000,
            FORPARSING = 0x8000
        }

        [DllImport("shell32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        [DllImport("shell32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int StrRetToBuf(IntPtr pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr LoadImage(IntPtr hinst, IntPtr name, uint type, int cx, int cy, uint fuLoad);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Icon resId of imageres.dll (Windows 10).
        /// </summary>
        public static Icon GetWin10StandloneApplicationsIcon(int resId)
        {
            return LoadResource(Path.Combine(Environment.SystemDirectory, "imageres.dll"), resId, IMAGE_ICON, h =>
            {
                Icon icon = (Icon)Icon.FromHandle(h).Clone();
                DestroyIcon(h);
                return icon;
            });
        }

        /// <summary>
        /// Icon resId of shell32.dll (Windows 8).
        /// </summary>
        public static Icon GetWin8StandloneApplicationsIcon(int resId)
        {
            return LoadResource(Path.Combine(Environment.SystemDirectory, "shell32.dll"), resId, IMAGE_ICON, h =>
            {
                Icon icon = (Icon)Icon.FromHandle(h).Clone();
                DestroyIcon(h);
                return icon;
            });
        }

        public static Icon GetWin10SystemToolsIcon(int resId)
        {
            return GetWin10StandloneApplicationsIcon(resId);
        }

        /// <summary>
        /// The Windows 7 start button bitmap (resource 6801 of explorer.exe), or null.
        /// </summary>
        public static Bitmap GetWin7StartMenuImage()
        {
            string explorer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
            return LoadResource(explorer, 6801, IMAGE_BITMAP, h =>
            {
                Bitmap bmp = Image.FromHbitmap(h);
                DeleteObject(h);
                return bmp;
            });
        }

        static T LoadResource<T>(string file, int resId, uint type, Func<IntPtr, T> convert) where T : class
        {
            IntPtr module = LoadLibraryEx(file, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                IntPtr handle = LoadImage(module, new IntPtr(resId), type, 0, 0, type == IMAGE_ICON ? LR_DEFAULTSIZE : 0);
                return handle == IntPtr.Zero ? null : convert(handle);
            }
            finally
            {
                FreeLibrary(module);
            }
        }
    }
}
