/*
 * Tells whether a packaged app of a given package family is installed by trying to read that
 * package's version through the Windows packaging APIs in kernel32. IsPackageInstalled calls
 * GetAppxVersion and treats any non-empty version string as installed. GetAppxVersion first calls
 * FindPackagesByPackageFamily with no buffers to learn the package count and the name buffer
 * length. It then calls it again to get the full names, takes the first one, and parses it with
 * PackageIdFromFullName, again using a size query followed by the real call. A zero count or an
 * unexpected status yields null, which reads as not installed.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    public static class InstallationChecker
    {
        internal const int  SIZEOF_WCHAR = 2;
        internal const int PACKAGE_INFORMATION_BASIC = 0;
        /// <summary>
        /// Filter passed to both FindPackagesByPackageFamily calls, so the size query and the real
        /// call see the same set of packages.
        /// </summary>
        internal const int PACKAGE_FILTER_HEAD = 0x00000010;

        /// <summary>
        /// Official evritra family names of packages we are looking for
        /// </summary>
        public static string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static string VantageBetaFamilyName = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        public static string SettingsForEnterpriseFamiliyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        [StructLayout(LayoutKind.Sequential)]
        private struct PACKAGE_VERSION
        {
            public ushort Revision;
            public ushort Build;
            public ushort Minor;
            public ushort Major;

            public Version ToVersion()
            {
                return new Version(Major, Minor, Build, Revision);
            }
        }

        internal enum AppxPackageArchitecture
        {
            X86 = 0,
            ARM = 5,
            X64 = 9,
            Neutral = 11,
            ARM64 = 12,
            X86OnARM = 14,
            Unknown = 0xFFFF
        }

        /// <summary>
        /// This is a class rather than a struct because Marshal.PtrToStructure(IntPtr, object)
        /// fills an existing instance. The string members stay raw pointers into the native buffer,
        /// and that buffer is freed right after copying.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class PACKAGE_ID
        {
            public uint reserved;
            public AppxPackageArchitecture processorArchitecture;
            public PACKAGE_VERSION version;
            public IntPtr name;
            public IntPtr publisher;
            public IntPtr resourceId;
            public IntPtr publisherId;
        }

        // https://docs.microsoft.com/en-us/windows/win32/api/appmodel/nf-appmodel-findpackagesbypackagefamily
        [DllImport("kernel32.dll", EntryPoint = "FindPackagesByPackageFamily", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern int FindPackagesByPackageFamilyInitial(string packageFamilyName, int packageFilters, ref int count, IntPtr packageFullNames, ref int bufferLength, IntPtr buffer, IntPtr packageProperties);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern int FindPackagesByPackageFamily(string packageFamilyName, int packageFilters, ref int count, IntPtr[] packageFullNames, ref int bufferLength, IntPtr buffer, IntPtr packageProperties);

        // https://msdn.microsoft.com/en-us/library/windows/desktop/dn866154(v=vs.85).aspx
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern int PackageIdFromFullName(string packageFullName, int flags, ref int bufferLength, IntPtr buffer);


        public static bool IsPackageInstalled(string packageName)
        {
            string appxVersionString = GetAppxVersion(packageName);

            if (!string.IsNullOrEmpty(appxVersionString))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns appx vesrion of package. 
        /// Sometimes when FindPackagesByPackageFamily returns 0 packageCount, but not errors.
        /// In that case appx version will be null.
        /// </summary>
        private static string GetAppxVersion(string packagePfn)
        {

            int count = 0;
            int bufferLength = 0;
            // The first pass has null arrays, so it only reports count and bufferLength, and its
            // return status is ignored. If nothing is found, count stays 0 and the method returns
            // null.
            FindPackagesByPackageFamilyInitial(packagePfn, InstallationChecker.PACKAGE_FILTER_HEAD, ref count, IntPtr.Zero, ref bufferLength, IntPtr.Zero, IntPtr.Zero);

            if (count > 0)
            {

                IntPtr[] packages = new IntPtr[count];
                // bufferLength is counted in UTF-16 characters, so it is doubled to get bytes.
                IntPtr buffer = Marshal.AllocHGlobal(bufferLength * 2);
                FindPackagesByPackageFamily(packagePfn, InstallationChecker.PACKAGE_FILTER_HEAD, ref count, packages, ref bufferLength, buffer, IntPtr.Zero);

                // Only the first full name is used. It points into buffer, so it is copied into a
                // managed string before buffer is freed.
                string packageName = Marshal.PtrToStringUni(packages[0]);
                Marshal.FreeHGlobal(buffer);
                // Unfortunately this method returns only build, rev, minor, major
                // Package name contains all the needed info
                bufferLength = 0;
                // Size query: with a zero length and no buffer, the call should return
                // InsufficientBuffer and set bufferLength in bytes. Any other status means no id
                // can be read, so the method returns null.
                int res = PackageIdFromFullName(packageName, InstallationChecker.PACKAGE_INFORMATION_BASIC, ref bufferLength, IntPtr.Zero);

                if (res != (int)Win32ErrorCodes.InsufficientBuffer)
                {
                    return null;
                }

                buffer = Marshal.AllocHGlobal(bufferLength);
                res = PackageIdFromFullName(packageName, InstallationChecker.PACKAGE_INFORMATION_BASIC, ref bufferLength, buffer);
                PACKAGE_ID package_Id = new PACKAGE_ID();
                Marshal.PtrToStructure(buffer, package_Id);
                Marshal.FreeHGlobal(buffer);
                // A version string comes back only when the second call reports Success; otherwise
                // the result is null.
                return res == (int)Win32ErrorCodes.Success ? package_Id.version.ToVersion().ToString() : null;
            }

            return null;
        }
    }
}
