using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Core.CommonApi
{
    /// <summary>
    /// Native callback without payload (an "initialized" or "finished" event): only the ffiContext
    /// given at registration comes back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ContextEventHandler(IntPtr ffiContext);
}
