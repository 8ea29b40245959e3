using Microsoft.Extensions.Logging;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Wraps http calls for dependency injections and testing purposes.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HttpWrapper : IHttpClient
    {
        /// <summary>
        /// One HttpClient is kept for the life of the wrapper, so connections are reused and the
        /// default headers are set only once.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWrapper"/> class.
        /// </summary>
        /// <param name="logger">Required logger instance.</param>
        /// <param name="context">Required product context.</param>
        public HttpWrapper(ILogger logger, Model.ProductContext context)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClient = new HttpClient();

            // Setup our headers
            string userAgent = $"events-sdk/{context.CollectSdkVersion} (OS:Windows; Product:{context.ProductId}; ProductVersion:{context.ProductVersion})";

            // TryAddWithoutValidation is used because the user agent contains semicolons and
            // spaces that strict parsing rejects.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                "User-Agent",
                userAgent);

            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                "x-client-events-sdk-version",
                context.CollectSdkVersion);

            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                "x-client-events-product-id",
                context.ProductId);

            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                "x-client-events-product-version",
                context.ProductVersion);
        }

        /// <summary>
        /// Make a GET http request.
        /// </summary>
        /// <param name="uri">Uri to query.</param>
        /// <returns>Http result indicating the success and the content.</returns>
        public Task<HttpResult> MakeGetRequestAsync(Uri uri)
        {
            return MakeGetRequestAsync(uri, null);
        }

        /// <summary>
        /// Make a GET http request.
        /// </summary>
        /// <param name="uri">Uri to query.</param>
        /// <param name="eTag">Optional eTag value. If provided, value will be sent.</param>
        /// <returns>Http result indicating the success and the content.</returns>
        public async Task<HttpResult> MakeGetRequestAsync(Uri uri, string eTag)
        {
            _logger.LogDebug($"Making GET request to {uri} with ETag: {eTag}...");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                if (!string.IsNullOrEmpty(eTag))
                {
                    request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue(eTag));
                }

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    // check for 304 unmodified status if supplied etag
                    if (!string.IsNullOrEmpty(eTag) && response.StatusCode == HttpStatusCode.NotModified)
                    {
                        _logger.LogInformation($"Response from to {uri} was 304 not modified, using etag {eTag}");
                        // Content is null on 304, so callers must keep their cached copy.
                        return new HttpResult((int)response.StatusCode, null);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        // Check for rate limit
                        if (response.StatusCode == (HttpStatusCode)429)
                        {
                            _logger.LogWarning("Server responded with 429, indicating request to self rate limit.");
                        }

                        _logger.LogError($"Request to {uri} was not success with status code {(int)response.StatusCode}");
                        // Failures return null content and do not throw, but network exceptions from
                        // SendAsync still reach the caller.
                        return new HttpResult((int)response.StatusCode, null);
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    _logger.LogInformation($"Code {response.StatusCode} from {uri}: Length: {responseContent.Length}");

                    // Return http result with etag value if present
                    return new HttpResult((int)response.StatusCode, responseContent)
                    {
                        HeaderEtag = response.Headers.ETag?.Tag
                    };
                }
            }
        }

        /// <summary>
        /// Make a POST http request.
        /// </summary>
        /// <param name="uri">Uri to post too.</param>
        /// <param name="content">Content to post in the body.</param>
        /// <returns>Http result indicating the success.</returns>
        public async Task<HttpResult> PostAsync(Uri uri, string content)
        {
            _logger.LogDebug($"Making POST request to {uri} with content length {content?.Length}");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                // A null content makes the StringContent constructor throw.
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"POST request to {uri} succeeded with status code {(int)response.StatusCode}");
                    }
                    else
                    {
                        // Check for rate limit
                        if (response.StatusCode == (HttpStatusCode)429)
                        {
                            _logger.LogWarning("Server responded with 429, indicating request to self rate limit.");
                        }

                        _logger.LogError($"POST request to {uri} FAILED with status code {(int)response.StatusCode}");
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();

                    // The response body is returned on failure too, so callers must check IsSuccess before
                    // using it.
                    return new HttpResult((int)response.StatusCode, responseContent);
                }
            }
        }

        /// <summary>
        /// Get the eTag value from the head request.
        /// </summary>
        /// <param name="uri">uri to check.</param>
        /// <returns>Etag value.</returns>
        public async Task<string> GetEtagAsync(Uri uri)
        {
            HttpResponseHeaders headers = await MakeHeadRequestAsync(uri);

            if (headers != null
                && headers.ETag != null
                && !string.IsNullOrEmpty(headers.ETag.Tag))
            {
                return headers.ETag.Tag;
            }

            return null;
        }

        /// <summary>
        /// The response is disposed when the method returns, but its headers object is returned, so
        /// callers should read the headers straight away.
        /// </summary>
        private async Task<HttpResponseHeaders> MakeHeadRequestAsync(Uri uri)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Head, uri))
            using (var response = await _httpClient.SendAsync(request))
            {
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogDebug($"HEAD request to {uri} succeeded with status code {(int)response.StatusCode}");
                }
                else
                {
                    _logger.LogError($"HEAD request to {uri} FAILED with status code {(int)response.StatusCode}");
                }

                return response.Headers;
            }
        }

        /// <summary>
        /// Does a simple ping to determine internet connection status.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsConnectedToInternet()
        {
            bool ret = false;

            try
            {
                // ICMP can be blocked while HTTPS still works, so a false result here does not
                // prove there is no connection.
                using (Ping pingSender = new Ping())
                {
                    // www.evritra.com always work, so is an easy target to try
                    PingReply reply = pingSender.Send("www.evritra.com");

                    if (reply.Status == IPStatus.Success)
                    {
                        ret = true;

                        _logger.Log(
                            LogLevel.Information,
                            $"Ping to {"www.evritra.com"} succeeded with status: {reply.Status}. Time: {reply.RoundtripTime} millis");
                    }
                    else
                    {
                        _logger.Log(
                            LogLevel.Warning,
                            $"Ping to {"www.evritra.com"} failed with status: {reply.Status}");
                        ret = false;
                    }
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, $"Exception while doing DNS lookup for www.evritra.com. {ex.Message}");
                ret = false;
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return ret;
        }
    }
}
