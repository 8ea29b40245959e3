using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;


namespace Common.telrevex_util
{
    /// <summary>
    /// Reads generic credentials from the Windows Credential Manager.
    /// </summary>
    public static class CredentialHelper
    {
        /// <summary>
        /// Wraps the CredRead buffer so CredFree runs exactly once, even if an exception occurs.
        /// </summary>
        private sealed class
            CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
        {
            public CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            public CREDENTIAL GetCredential()
            {
                if (!IsInvalid)
                {
                    return (CREDENTIAL)Marshal.PtrToStructure(handle, typeof(CREDENTIAL));
                }
                throw new InvalidOperationException("Invalid CriticalHandle!");
            }

            protected override bool ReleaseHandle()
            {
                if (!IsInvalid)
                {
                    CredFree(handle);
                    SetHandleAsInvalid();
                    return true;
                }
                return false;
            }
        }

        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool CredRead(string target, CredentialType type,
            int reservedFlag, out IntPtr CredentialPtr);

        [DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool CredFree([In] IntPtr cred);

        /// <summary>
        /// Returns null when no generic credential exists for the target, or when the read fails.
        /// </summary>
        public static Credential ReadCredential(string target)
        {
            IntPtr nCredPtr;
            Credential nativeCredential;
            if (CredRead(target, CredentialType.Generic, 0, out nCredPtr))
            {
                using (CriticalCredentialHandle critCred = new CriticalCredentialHandle(nCredPtr))
                {
                    // The data is copied out before the using block frees the native buffer.
                    nativeCredential = ReadCredential(critCred.GetCredential());
                }
            } else
            {
                return null;
            }
            return nativeCredential;
        }

        /// <summary>
        /// The field order and types must match the native CREDENTIAL layout, or marshalling reads
        /// the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public UInt32 Flags;
            public CredentialType Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public UInt32 CredentialBlobSize;
            public IntPtr CredentialBlob;
            public UInt32 Persist;
            public UInt32 AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }

        private static Credential ReadCredential(CREDENTIAL credential)
        {
            var target = Marshal.PtrToStringUni(credential.TargetName);
            var userName = Marshal.PtrToStringUni(credential.UserName);
            System.Security.SecureString secureCredentialBlob = null;
            // A credential with no blob keeps a null password.
            if (credential.CredentialBlob != IntPtr.Zero)
            {
                secureCredentialBlob = new System.Security.SecureString();
                Array.ForEach(
                    Marshal.PtrToStringUni(
                            credential.CredentialBlob,
                            (int)credential.CredentialBlobSize / 2)
                        .ToArray(), secureCredentialBlob.AppendChar);
            }
            return new Credential(credential.Type, target, userName, secureCredentialBlob);
        }
    }
}
