/*
 * Mirrors the Windows NETRESOURCE structure for interop; structs default to sequential layout, so
 * field order must match, and the four strings marshal as LPTStr pointers.
 */
using System.Runtime.InteropServices;

namespace Telrevex.UNCObject
{
    public struct NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpLocalName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpRemoteName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpProvider;
    }
}
