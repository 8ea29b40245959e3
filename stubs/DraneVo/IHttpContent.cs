// Stand-in for the Windows Runtime type Windows.Web.Http.IHttpContent (Windows only), used by 028_DraneVo.
// 
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Web.Http
{
    public interface IHttpContent
    {
        Task<string> ReadAsStringAsync();
        Task<IBuffer> ReadAsBufferAsync();
    }
}
