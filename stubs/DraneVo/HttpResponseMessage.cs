// Stand-in for the Windows Runtime type Windows.Web.Http.HttpResponseMessage (Windows only), used by 028_DraneVo.
// 
using System;

namespace Windows.Web.Http
{
    public sealed class HttpResponseMessage : IDisposable
    {
        public HttpStatusCode StatusCode { get; set; }

        public IHttpContent Content { get; set; }

        public void Dispose() { }
    }
}
