/*
 * Checks whether a packaged app from a given package family is installed, using the Windows
 * packaging functions in kernel32. GetAppxVersion finds the family's head package, turns its full
 * name into a PACKAGE_ID, and formats that package's version. IsPackageInstalled treats any
 * non-empty version as installed. Each native call is made twice, first to learn the sizes and
 * then to fill buffers of those sizes.
 */
using System;
using System.Runtime.InteropServices;


namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    internal static class InstallationChecker
    {
        /// <summary>
        /// Values copied from the native processor architecture enum so the PACKAGE_ID field
        /// marshals directly.
        /// </summary>
        internal enum AppxPackageArchitecture
        {
            X86 = 0,
            ARM = 5,
            X64 = 9,
            Neutral = 11,
            ARM64 = 12,
            X86OnARM = 14,
            Unknown = 0xFFFF
        } // from appmodel.h

        /// <summary>
        /// Lengths from the package lookup are counted in UTF-16 characters, so they are multiplied
        /// by this to get bytes.
        /// </summary>
        internal const int SIZEOF_WCHAR = 2;
        internal const int PACKAGE_INFORMATION_BASIC = 0x0;
        internal const int PACKAGE_FILTER_HEAD = 0x00000010;

        /// <summary>
        /// Same native entry point as the next import, declared with a plain pointer for the names
        /// argument so the first call can pass zero and receive only count and length.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindPackagesByPackageFamily", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int FindPackagesByPackageFamilyInitial(string packageFamilyName, int packageFilters, ref int count, IntPtr packageFullNames, ref int bufferLength, IntPtr buffer, IntPtr packageProperties);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int FindPackagesByPackageFamily(string packageFamilyName, int packageFilters, ref int count, IntPtr[] packageFullNames, ref int bufferLength, IntPtr buffer, IntPtr packageProperties);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int PackageIdFromFullName(string packageFullName, int flags, ref int bufferLength, IntPtr buffer);

        public static string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static string VantageBetaFamilyName = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        public static string SettingsForEnterpriseFamiliyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        /// <summary>
        /// Check whether a package is installed.
        /// </summary>
        /// <param name="packageName">Package identifier</param>
        /// <returns><see langword="true"/> if the package is installed, <see langword="false"/> otherwise.</returns>
        public static bool IsPackageInstalled(string packageName)
        {
            // Null and empty versions both mean not installed.
            string appVersion = GetAppxVersion(packageName);
            if (!string.IsNullOrEmpty(appVersion))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fields run from Revision to Major, following the native version layout in memory;
        /// ToVersion reorders them as Major.Minor.Build.Revision.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PACKAGE_VERSION
        {
            public UInt16 Revision;
            public UInt16 Build;
            public UInt16 Minor;
            public UInt16 Major;

            public Version ToVersion()
            {
                return new Version(Major, Minor, Build, Revision);
            }
        }

        /// <summary>
        /// Declared as a class so PtrToStructure can fill an existing instance; the pointer fields
        /// point into the native buffer and are never read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class PACKAGE_ID
        {
            public UInt32 reserved;
            public AppxPackageArchitecture processorArchitecture;
            public PACKAGE_VERSION version;
            public IntPtr name;
            public IntPtr publisher;
            public IntPtr resourceId;
            public IntPtr publisherId;
        }

        private static string GetAppxVersion(string packagePfn)
        {
            int count = 0;
            int len = 0;

            // Sizing pass: only count and len matter, and the return code is not checked.
            FindPackagesByPackageFamilyInitial(packagePfn, PACKAGE_FILTER_HEAD, ref count, IntPtr.Zero, ref len, IntPtr.Zero, IntPtr.Zero);
            if (count > 0)
            {
                IntPtr[] fullNames = new IntPtr[count];
                // One buffer holds all full-name strings; the fullNames entries point into it.
                IntPtr fullNamesBuffer = Marshal.AllocHGlobal(len * SIZEOF_WCHAR);

                FindPackagesByPackageFamily(packagePfn, PACKAGE_FILTER_HEAD, ref count, fullNames, ref len, fullNamesBuffer, IntPtr.Zero);

                // Only the first head package is used, and its name is copied to a managed string
                // before the buffer it points into is freed.
                string fullName = Marshal.PtrToStringUni(fullNames[0]);
                Marshal.FreeHGlobal(fullNamesBuffer);

                len = 0;
                int ret = PackageIdFromFullName(fullName, PACKAGE_INFORMATION_BASIC, ref len, IntPtr.Zero);
                // With a zero length the call should report 122, the Win32 insufficient-buffer
                // code, along with the needed byte count; any other result means the name could
                // not be parsed.
                if (ret != 122)
                {
                    return null;
                }

                fullNamesBuffer = Marshal.AllocHGlobal(len);
                ret = PackageIdFromFullName(fullName, PACKAGE_INFORMATION_BASIC, ref len, fullNamesBuffer);

                PACKAGE_ID package = new PACKAGE_ID();
                // The version is copied into the managed object before the native buffer is freed,
                // and the fill call's result is checked only afterwards.
                Marshal.PtrToStructure(fullNamesBuffer, package);
                Marshal.FreeHGlobal(fullNamesBuffer);
                if (ret != 0)
                {
                    return null;
                }

                return package.version.ToVersion().ToString();
            }
            else
            {
                // A count of zero means no package in that family passed the head filter.
                return null;
            }
        }
    }
}
