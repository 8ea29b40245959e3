// Stand-in for the Windows Runtime type Windows.Web.Http.HttpMethod (Windows only), used by 028_DraneVo.
// 
namespace Windows.Web.Http
{
    public sealed class HttpMethod
    {
        private HttpMethod(string method) { Method = method; }

        public string Method { get; }

        public static HttpMethod Get { get; } = new HttpMethod("GET");

        public static HttpMethod Post { get; } = new HttpMethod("POST");

        public override string ToString() => Method;
    }
}
