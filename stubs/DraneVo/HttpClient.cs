// Stand-in for the Windows Runtime type Windows.Web.Http.HttpClient (Windows only), used by 028_DraneVo.
// Sends the request with .NET's System.Net.Http.HttpClient.
using System;
using System.Threading.Tasks;

namespace Windows.Web.Http
{
    public sealed class HttpClient : IDisposable
    {
        private readonly global::System.Net.Http.HttpClient _client = new global::System.Net.Http.HttpClient();

        public async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request)
        {
            var message = new global::System.Net.Http.HttpRequestMessage(new global::System.Net.Http.HttpMethod(request.Method.Method), request.RequestUri);
            if (request.Content is HttpStringContent text)
            {
                message.Content = new global::System.Net.Http.StringContent(text.Content, text.Encoding, text.MediaType);
            }
            foreach (var header in request.Headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            using (var response = await _client.SendAsync(message).ConfigureAwait(false))
            {
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return new HttpResponseMessage { StatusCode = (HttpStatusCode)(int)response.StatusCode, Content = new HttpBytesContent(body) };
            }
        }

        public void Dispose() => _client.Dispose();
    }
}
