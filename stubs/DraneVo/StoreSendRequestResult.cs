// Stand-in for the Windows Runtime type Windows.Services.Store.StoreSendRequestResult (Windows only), used by 028_DraneVo.
// 
namespace Windows.Services.Store
{
    public sealed class StoreSendRequestResult
    {
        public string Response { get; set; }
    }
}
