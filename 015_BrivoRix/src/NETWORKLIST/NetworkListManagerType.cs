using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// The Network List Manager object (CLSID DCB00C01-570F-4A9B-8D69-199FDBA5723B) as seen through
    /// its default interface; NetworkManager creates it from the CLSID and casts it to this type.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    public interface NetworkListManager : INetworkListManager
    {
    }
}
