/*
 * Posts a string body to a URL and reports only the HTTP status code, using a new HttpClient with
 * the system proxy on each call. HttpStatusCode.Unused marks failure for a rejected URL or any
 * exception, including cancellation, so callers must treat it apart from real server codes.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Utils
{
    public class HttpBroker : IHttpBroker
    {
        public async Task<HttpStatusCode> MakePostRequestAsync(Uri url, string content, CancellationToken cancellationToken)
        {
            if ((url == null) || (string.IsNullOrWhiteSpace(url.AbsolutePath)))
            {
                LogUtil.Logger.Error("Invalid url(internal error)");
                return HttpStatusCode.Unused;
            }
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    handler.Proxy = WebRequest.GetSystemWebProxy();

                    using (var client = new HttpClient(handler))
                    {
                        // Blank or whitespace content is sent as a post with no body.
                        using (HttpResponseMessage response = string.IsNullOrWhiteSpace(content) ?
                            await client.PostAsync(url, null, cancellationToken)
                            : await client.PostAsync(url, new StringContent(content), cancellationToken))
                        {
                            // Non-success codes are returned as they are, not thrown.
                            return response.StatusCode;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Http request error: " + e.Message);
            }

            return HttpStatusCode.Unused;
        }
    }
}
