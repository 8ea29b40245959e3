// Stand-in for the Windows Runtime type a Windows.Web.Http response body (IHttpContent) (Windows only), used by 028_DraneVo.
// The bytes of a response.
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Web.Http
{
    internal sealed class HttpBytesContent : IHttpContent
    {
        private readonly byte[] _bytes;

        public HttpBytesContent(byte[] bytes) { _bytes = bytes; }

        public Task<string> ReadAsStringAsync() => Task.FromResult(Encoding.UTF8.GetString(_bytes));

        public Task<IBuffer> ReadAsBufferAsync() => Task.FromResult(ByteBuffer.Create(_bytes));
    }
}
