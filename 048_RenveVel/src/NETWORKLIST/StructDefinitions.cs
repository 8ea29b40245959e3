/*
 * COM interop declarations for Windows network list connections. IEnumNetworkConnections hands out
 * connections through Next, and each INetworkConnection reports Internet reachability and its
 * adapter id. TypeIdentifier matches these embedded types to the COM interfaces by GUID.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    [ComImport]
    [Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface IEnumNetworkConnections : IEnumerable
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Next([In] uint celt, [MarshalAs(UnmanagedType.Interface)] out INetworkConnection rgelt, [In][Out] ref uint pceltFetched);
    }

    [ComImport]
    [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface INetworkConnection
    {
        [DispId(2)]
        bool IsConnectedToInternet
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
            get;
        }

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Guid GetAdapterId();
    }
}
