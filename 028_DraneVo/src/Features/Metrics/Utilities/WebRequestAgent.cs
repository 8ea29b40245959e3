/*
 * Performs one HTTP POST per call with a new HttpClient that uses the system default proxy. It
 * returns the response body and the numeric status as a tuple. Network and cancellation errors are
 * logged and produce an empty body, with status -1 if no response arrived. Only a null Uri, or one
 * whose AbsolutePath is blank, raises an exception to the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;

namespace DraneVo.Features.Metrics.Utilities
{
    internal class WebRequestAgent : IWebRequestAgent
    {
        public async Task<Tuple<string, int>> PostAsync(Uri url, StringContent content, CancellationToken cancellationToken)
        {
            // The null test must come first, because reading AbsolutePath needs an instance.
            if (url == null || string.IsNullOrWhiteSpace(url.AbsolutePath))
            {
                throw new ArgumentNullException($"PostAsync requires valid Uri {url}");
            }

            string responseText = string.Empty;
            // It stays -1 when the request throws before any response, and SendDataAsync treats
            // that as an unexpected status.
            int statusCode = -1;
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    // Requests go through the system-wide default proxy settings.
                    handler.Proxy = WebRequest.DefaultWebProxy;
                    using (HttpClient httpClient = new HttpClient(handler))
                    {
                        using (HttpResponseMessage response = await httpClient.PostAsync(url, content, cancellationToken))
                        {
                            statusCode = (int)response.StatusCode;
                            if (response.IsSuccessStatusCode)
                            {
                                // The result carries the response body; non-success
                                // statuses return an empty string.
                                responseText = await response.Content.ReadAsStringAsync();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation lands here too, so a cancelled post returns an empty body and -1
                // instead of throwing.
                LogUtil.Logger.Info("Metrics:WebRequestAgent: : PostAsync exception " + ex.Message);
                responseText = string.Empty;
            }

            return new Tuple<string, int>(responseText, statusCode);
        }
    }
}
