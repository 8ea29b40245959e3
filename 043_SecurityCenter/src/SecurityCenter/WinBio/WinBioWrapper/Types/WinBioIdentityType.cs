/*
 * Declares an explicit-layout identity struct whose four-byte Type tag at offset 0 selects which
 * overlapping payload at offset 4 holds meaning: null, wildcard, template GUID or account SID.
 */
namespace SecurityCenter.WinBio.WinBioWrapper.Types
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    [StructLayout(LayoutKind.Explicit)]
    public struct WINBIO_IDENTITY
    {
        [FieldOffset(0)]public WINBIO_IDENTITY_TYPE Type;
        /// <summary>
        /// Null, Wildcard, TemplateGuid and AccountSid all start at offset 4, so writing any one
        /// overwrites the bytes of the others.
        /// </summary>
        [FieldOffset(4)] public uint Null; // null
        [FieldOffset(4)] public uint Wildcard; // wildcard
        [FieldOffset(4)] public Guid TemplateGuid;
        [FieldOffset(4)] public Internal._WINBIO_IDENTITY_SID AccountSid;
    }

    public enum WINBIO_IDENTITY_TYPE : uint
    {
        WINBIO_ID_TYPE_NULL = 0x00000000,
        WINBIO_ID_TYPE_WILDCARD = 0x00000001,
        WINBIO_ID_TYPE_GUID = 0x00000002,
        WINBIO_ID_TYPE_SID = 0x00000003
    }


    namespace Internal
    {
        public struct _WINBIO_IDENTITY_SID
        {
            public const uint SECURITY_MAX_SID_SIZE = 68;

            public uint Size;

            /// <summary>
            /// Size makes f occupy SECURITY_MAX_SID_SIZE, 68 bytes, inline, and FixedElementField
            /// addresses its first byte.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = (int)SECURITY_MAX_SID_SIZE)]
            [UnsafeValueType]
            public struct f
            {
                public byte FixedElementField;
            }

            public f Data;
        }
    }
}
