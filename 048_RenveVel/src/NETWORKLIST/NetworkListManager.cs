using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// COM interop type of the system Network List Manager (CLSID DCB00C01-570F-4A9B-8D69-199FDBA5723B);
    /// only GetNetworkConnections is called, the two methods before it keep the vtable slots.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface NetworkListManager
    {
        [DispId(1)]
        object GetNetworks([In] int flags);

        [DispId(2)]
        object GetNetwork([In] System.Guid networkId);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumNetworkConnections GetNetworkConnections();
    }
}
