// Stand-in for the Windows Runtime type Vanara.PInvoke.NetListMgr.INetworkListManager (Windows' Network List Manager COM interface; the package is not served) (Windows only), used by 028_DraneVo.
// 
namespace Vanara.PInvoke.NetListMgr
{
    public interface INetworkListManager
    {
        bool IsConnectedToInternet { get; }
    }
}
