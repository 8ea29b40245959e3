using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks a file's Authenticode signature through Windows' WinVerifyTrust and that Evritra
    /// signed it. Where that check can't run, the file is not trusted.
    /// </summary>
    public static class FileValidator
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const string Signer = "O=Evritra";

        public static TrustStatus GetTrustStatus(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return TrustStatus.FileNotFound;
            }
            if (!IsSignatureValid(filePath))
            {
                return TrustStatus.NotTrusted;
            }

            string subject = X509Certificate.CreateFromSignedFile(filePath).Subject;
            return subject.Contains(Signer) ? TrustStatus.Trusted : TrustStatus.NotTrusted;
        }

        /// <summary>
        /// Whether WinVerifyTrust finds the file's Authenticode signature valid, whoever signed it;
        /// false where that check can't run.
        /// </summary>
        public static bool IsSignatureValid(string filePath)
        {
            try
            {
                var fileInfo = new WinTrustFileInfo { StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = filePath };
                IntPtr filePtr = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
                try
                {
                    Marshal.StructureToPtr(fileInfo, filePtr, false);
                    var data = new WinTrustData
                    {
                        StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                        UiChoice = 2,
                        UnionChoice = 1,
                        FileInfo = filePtr,
                        StateAction = 0
                    };
                    Guid action = GenericVerifyV2;
                    return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
                }
                finally
                {
                    Marshal.FreeHGlobal(filePtr);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn("signature check not available: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fetches into the folder the thumbprints of third-party signers that Evritra trusts for the
        /// files there. They come from Evritra's signing service, which is outside this machine: none
        /// is fetched, so no other signer is trusted.
        /// </summary>
        public static bool FetchAdditionalThumbPrint(string cacheFolder)
        {
            Evritra.VantageService.Utilities.LogUtil.Logger.Warn("no trusted signer list is available for " + cacheFolder);
            return false;
        }

        /// <summary>
        /// Whether a Windows security catalog holds the file's hash; catalogs are the paths of those
        /// catalogs (empty when none, or where the check can't run).
        /// </summary>
        public static bool IsCatalogSigned(string filePath, out string[] catalogs)
        {
            var found = new System.Collections.Generic.List<string>();
            catalogs = found.ToArray();
            IntPtr admin = IntPtr.Zero;
            try
            {
                byte[] hash;
                using (FileStream file = File.OpenRead(filePath))
                {
                    if (!CryptCATAdminAcquireContext(out admin, IntPtr.Zero, 0))
                    {
                        return false;
                    }
                    int size = 0;
                    CryptCATAdminCalcHashFromFileHandle(file.SafeFileHandle.DangerousGetHandle(), ref size, null, 0);
                    hash = new byte[size];
                    if (size == 0 || !CryptCATAdminCalcHashFromFileHandle(file.SafeFileHandle.DangerousGetHandle(), ref size, hash, 0))
                    {
                        return false;
                    }
                }
                IntPtr catalog = IntPtr.Zero;
                while ((catalog = CryptCATAdminEnumCatalogFromHash(admin, hash, hash.Length, 0, ref catalog)) != IntPtr.Zero)
                {
                    var info = new CatalogInfo { StructSize = (uint)Marshal.SizeOf(typeof(CatalogInfo)) };
                    if (CryptCATCatalogInfoFromContext(catalog, ref info, 0))
                    {
                        found.Add(info.CatalogFile);
                    }
                }
                catalogs = found.ToArray();
                return catalogs.Length > 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn("catalog check not available: " + ex.Message);
                return false;
            }
            finally
            {
                if (admin != IntPtr.Zero)
                {
                    CryptCATAdminReleaseContext(admin, 0);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CatalogInfo
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string CatalogFile;
        }

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATAdminAcquireContext(out IntPtr admin, IntPtr subsystem, uint flags);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATAdminReleaseContext(IntPtr admin, uint flags);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATAdminCalcHashFromFileHandle(IntPtr file, ref int size, byte[] hash, uint flags);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr admin, byte[] hash, int size, uint flags, ref IntPtr previous);

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CryptCATCatalogInfoFromContext(IntPtr catalog, ref CatalogInfo info, uint flags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            public string FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public uint UiChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData;
            public string UrlReference;
            public uint ProvFlags;
            public uint UiContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid action, ref WinTrustData data);
    }
}
