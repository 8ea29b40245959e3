using System.Collections;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// Network List Manager COM interface; only its first member (GetNetworks, the first slot after
    /// IDispatch) is declared, so the vtable order stays right.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkListManager
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumerable GetNetworks(NLM_ENUM_NETWORK flags);
    }
}
