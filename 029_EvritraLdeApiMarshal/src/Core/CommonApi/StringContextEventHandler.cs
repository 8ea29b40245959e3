using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Core.CommonApi
{
    /// <summary>
    /// Native callback with a payload: the engine passes a null-terminated UTF-8 string (JSON for
    /// results, a message for errors) and the ffiContext given at registration.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void StringContextEventHandler([MarshalAs(UnmanagedType.LPUTF8Str)] string payload, IntPtr ffiContext);
}
