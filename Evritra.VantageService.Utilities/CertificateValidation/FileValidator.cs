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
                    if (WinVerifyTrust(IntPtr.Zero, ref action, ref data) != 0)
                    {
                        return TrustStatus.NotTrusted;
                    }

                    string subject = X509Certificate.CreateFromSignedFile(filePath).Subject;
                    return subject.Contains(Signer) ? TrustStatus.Trusted : TrustStatus.NotTrusted;
                }
                finally
                {
                    Marshal.FreeHGlobal(filePtr);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn("signature check not available: " + ex.Message);
                return TrustStatus.NotTrusted;
            }
        }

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
