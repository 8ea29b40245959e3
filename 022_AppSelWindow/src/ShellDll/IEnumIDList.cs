using System;
using System.Runtime.InteropServices;

namespace ShellDll
{
    /// <summary>
    /// The shell's IEnumIDList interface: hands out the item ids of a folder one after the other.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F2-0000-0000-C000-000000000046")]
    public interface IEnumIDList
    {
        [PreserveSig]
        int Next(int celt, out IntPtr rgelt, out int pceltFetched);

        [PreserveSig]
        int Skip(int celt);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IEnumIDList ppenum);
    }
}
