// Stand-in for the Windows Runtime type Windows.Web.Http.HttpStatusCode (Windows only), used by 028_DraneVo.
// Windows' names for the HTTP status codes the callers test.
namespace Windows.Web.Http
{
    public enum HttpStatusCode { None = 0, Ok = 200, NotFound = 404, InternalServerError = 500 }
}
