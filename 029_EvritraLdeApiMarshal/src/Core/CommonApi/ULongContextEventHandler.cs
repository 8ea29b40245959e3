using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Core.CommonApi
{
    /// <summary>
    /// Native callback with a 64-bit value (a window handle for the focus-window event) and the
    /// ffiContext given at registration.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ULongContextEventHandler(ulong value, IntPtr ffiContext);
}
