/*
 * Sequential-layout structs where TOKEN_USER wraps one _SID_AND_ATTRIBUTES, a SID pointer followed
 * by an int of attributes.
 */
namespace SecurityCenter.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    internal struct TOKEN_USER
    {
        public _SID_AND_ATTRIBUTES User;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public int Attributes;
    }

}
