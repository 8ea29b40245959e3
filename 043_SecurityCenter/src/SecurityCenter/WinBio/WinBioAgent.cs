using System;
using System.Runtime.InteropServices;
using SecurityCenter.Services;
using SecurityCenter.WinBio.WinBioWrapper.Types;

namespace SecurityCenter.WinBio
{
    /// <summary>
    /// Asks the Windows Biometric Framework whether the signed-in user has enrolled a sample of one
    /// biometric type on any sensor of the system pool.
    /// </summary>
    static class WinBioAgent
    {
        private const uint WINBIO_POOL_SYSTEM = 1;
        private const uint WINBIO_FLAG_DEFAULT = 0;
        private static readonly IntPtr WINBIO_DB_DEFAULT = new IntPtr(1);
        // Size of one WINBIO_UNIT_SCHEMA: five ULONGs, five WCHAR[256] strings, one WINBIO_VERSION.
        private const int UnitSchemaSize = 5 * 4 + 5 * 256 * 2 + 8;

        /// <summary>
        /// False when there is no sensor of the type or no enrollment of the user on one; null when
        /// the framework could not be asked.
        /// </summary>
        public static bool? IsEnrolled(WINBIO_BIOMETRIC_TYPE type)
        {
            if (WinBioEnumBiometricUnits(type, out IntPtr schemaArray, out UIntPtr unitCount) < 0)
            {
                return null;
            }

            IntPtr session = IntPtr.Zero;
            IntPtr identity = IntPtr.Zero;
            try
            {
                if (unitCount.ToUInt64() == 0)
                {
                    return false;
                }
                if (WinBioOpenSession(type, WINBIO_POOL_SYSTEM, WINBIO_FLAG_DEFAULT, IntPtr.Zero, UIntPtr.Zero, WINBIO_DB_DEFAULT, out session) < 0)
                {
                    return null;
                }

                identity = CreateSidIdentity(LogonPasswordDetector.GetCurrentUserSid());
                for (ulong i = 0; i < unitCount.ToUInt64(); i++)
                {
                    uint unitId = (uint)Marshal.ReadInt32(schemaArray, (int)i * UnitSchemaSize);
                    if (WinBioEnumEnrollments(session, unitId, identity, out IntPtr subFactors, out UIntPtr subFactorCount) >= 0)
                    {
                        WinBioFree(subFactors);
                        if (subFactorCount.ToUInt64() > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            finally
            {
                if (identity != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(identity);
                }
                if (session != IntPtr.Zero)
                {
                    WinBioCloseSession(session);
                }
                WinBioFree(schemaArray);
            }
        }

        /// <summary>
        /// A WINBIO_IDENTITY of type SID holding the given account SID.
        /// </summary>
        private static IntPtr CreateSidIdentity(byte[] sid)
        {
            IntPtr identity = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINBIO_IDENTITY)));
            for (int i = 0; i < Marshal.SizeOf(typeof(WINBIO_IDENTITY)); i++)
            {
                Marshal.WriteByte(identity, i, 0);
            }
            Marshal.WriteInt32(identity, 0, (int)WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_SID);
            Marshal.WriteInt32(identity, 4, sid.Length);
            Marshal.Copy(sid, 0, identity + 8, sid.Length);
            return identity;
        }

        [DllImport("winbio.dll")]
        private static extern int WinBioEnumBiometricUnits(WINBIO_BIOMETRIC_TYPE factor, out IntPtr unitSchemaArray, out UIntPtr unitCount);

        [DllImport("winbio.dll")]
        private static extern int WinBioOpenSession(WINBIO_BIOMETRIC_TYPE factor, uint poolType, uint flags, IntPtr unitArray, UIntPtr unitCount, IntPtr databaseId, out IntPtr sessionHandle);

        [DllImport("winbio.dll")]
        private static extern int WinBioEnumEnrollments(IntPtr sessionHandle, uint unitId, IntPtr identity, out IntPtr subFactorArray, out UIntPtr subFactorCount);

        [DllImport("winbio.dll")]
        private static extern int WinBioCloseSession(IntPtr sessionHandle);

        [DllImport("winbio.dll")]
        private static extern int WinBioFree(IntPtr address);
    }
}
