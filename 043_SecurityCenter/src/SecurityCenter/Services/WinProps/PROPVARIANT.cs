namespace SecurityCenter.Services.WinProps
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The PROPVARIANT that IShellItem2.GetProperty fills: a type tag, three reserved words and an
    /// 8-byte value (16 bytes on 64-bit with a pointer pair), read here through its integer views.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct PROPVARIANT
    {
        [FieldOffset(0)] public ushort vt;
        [FieldOffset(2)] public ushort wReserved1;
        [FieldOffset(4)] public ushort wReserved2;
        [FieldOffset(6)] public ushort wReserved3;
        [FieldOffset(8)] public int intVal;
        [FieldOffset(8)] public uint uintVal;
        [FieldOffset(8)] public long hVal;
        [FieldOffset(8)] public IntPtr pointerVal;
        [FieldOffset(16)] public IntPtr pointerVal2;
    }
}
