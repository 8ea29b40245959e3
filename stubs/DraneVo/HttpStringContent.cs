// Stand-in for the Windows Runtime type Windows.Web.Http.HttpStringContent (Windows only), used by 028_DraneVo.
// Text in an encoding with a media type.
using Encoding = System.Text.Encoding;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Web.Http
{
    public sealed class HttpStringContent : IHttpContent
    {
        public HttpStringContent(string content, UnicodeEncoding encoding, string mediaType)
        {
            Content = content;
            Encoding = encoding == UnicodeEncoding.Utf8 ? global::System.Text.Encoding.UTF8
                : encoding == UnicodeEncoding.Utf16LE ? global::System.Text.Encoding.Unicode : global::System.Text.Encoding.BigEndianUnicode;
            MediaType = mediaType;
        }

        internal string Content { get; }

        internal Encoding Encoding { get; }

        internal string MediaType { get; }

        public Task<string> ReadAsStringAsync() => Task.FromResult(Content);

        public Task<IBuffer> ReadAsBufferAsync() => Task.FromResult(ByteBuffer.Create(Encoding.GetBytes(Content)));
    }
}
