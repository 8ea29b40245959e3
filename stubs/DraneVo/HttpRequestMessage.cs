// Stand-in for the Windows Runtime type Windows.Web.Http.HttpRequestMessage (Windows only), used by 028_DraneVo.
// 
using System;
using System.Collections.Generic;

namespace Windows.Web.Http
{
    public sealed class HttpRequestMessage : IDisposable
    {
        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }

        public HttpMethod Method { get; }

        public Uri RequestUri { get; }

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public IHttpContent Content { get; set; }

        public void Dispose() { }
    }
}
