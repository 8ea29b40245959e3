/*
 * Lets a COM client such as script make HTTP GET and POST calls and get the outcome through a
 * callback object. Each public method builds a request from a url and an optional JSON object of
 * headers (plus, for POST, a JSON content description). It sends the request with a fresh
 * Windows.Web.Http client and then reads the response. Only a 200 OK response has its body read;
 * any other status yields empty data. Results go to the callback through a COMHelper built on the
 * dispatcher given to the constructor.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Web.Http;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class HttpClientWrapper
    {
        /// <summary>
        /// Held only to build a COMHelper for each callback invocation.
        /// </summary>
        private IVantageUiDispatcher uiDispatcher;

        public HttpClientWrapper(IVantageUiDispatcher dispather)
        {
            uiDispatcher = dispather;
        }

        public async Task SendGetRequestAsStringAsync(string url, string headers, object resultCallback)
        {
            // An exception while building or sending the request, such as a relative url making
            // new Uri throw, faults the returned task before any callback is reached.
            HttpResponseMessage httpResponseMessage = await SendRequestAsync(CreateHttpGetRequest(url, headers));
            await ReadAsStringAsync(httpResponseMessage, resultCallback);
        }

        public async Task SendGetRequestAsBufferAsync(string url, string headers, object resultCallback)
        {
            HttpResponseMessage httpResponseMessage = await SendRequestAsync(CreateHttpGetRequest(url, headers));
            // Unlike the string variants, this path hands the callback two separate arguments,
            // status and text, rather than one JSON string.
            await ReadAsBufferAsync(httpResponseMessage, resultCallback);
        }

        public async Task SendPostStringRequestAsync(string url, string headers, string reqquestContent, object resultCallback)
        {
            // reqquestContent must be JSON matching HttpRequestContent; it is parsed before the
            // url is turned into a Uri.
            HttpResponseMessage httpResponseMessage = await SendRequestAsync(CreateHttpPostRequestWithPostData(url, headers, reqquestContent));
            await ReadAsStringAsync(httpResponseMessage, resultCallback);
        }

        private HttpRequestMessage CreateHttpGetRequest(string url, string headers)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

            // headers is a JSON object of name/value pairs, e.g. {"Accept":"application/json"}
            // adds one Accept header; null, empty or whitespace adds none.
            if (!string.IsNullOrWhiteSpace(headers))
            {
                var headersDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(headers);
                foreach (KeyValuePair<string, string> kp in headersDictionary)
                {
                    requestMessage.Headers.Add(kp.Key, kp.Value);
                }
            }

            return requestMessage;
        }

        private HttpRequestMessage CreateHttpPostRequestWithPostData(string url, string headers, string requestContent)
        {
            var contentObject = JsonConvert.DeserializeObject<HttpRequestContent>(requestContent);
            // unicodeEncoding is cast straight to the Windows UnicodeEncoding enum, where 0 is
            // Utf8, 1 Utf16LE and 2 Utf16BE; contentType becomes the media type of the string
            // body.
            var requestMesage = new HttpRequestMessage(HttpMethod.Post, new Uri(url))
            {
                Content = new HttpStringContent(contentObject.Data, (UnicodeEncoding)contentObject.UnicodeEncoding, contentObject.ContentType)
            };

            if (!string.IsNullOrWhiteSpace(headers))
            {
                var headersDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(headers);
                foreach (KeyValuePair<string, string> kp in headersDictionary)
                {
                    requestMesage.Headers.Add(kp.Key, kp.Value);
                }
            }

            return requestMesage;
        }

        private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request)
        {
            // A new client is created and disposed for every request, so this class keeps no
            // client state between calls.
            using (var httpClient = new Windows.Web.Http.HttpClient())
            {
                return await httpClient.SendRequestAsync(request);
            }
        }

        private async Task ReadAsStringAsync(HttpResponseMessage response, object resultCallback)
        {
#pragma warning disable CA1307
            // Only exactly Ok (200) counts as success; a 201 or 204 also ends in the empty-data
            // branch.
            if (response.StatusCode == HttpStatusCode.Ok)
            {
                string responseResult = await response.Content.ReadAsStringAsync();

                COMHelper comHelper = new COMHelper(this.uiDispatcher);
                comHelper.InvokeJsCallBack(resultCallback, new object[]
                {
                    new {
                        // The callback receives one JSON string holding statusCode and
                        // responseData; for a 404, responseData is empty.
                        statusCode = response.StatusCode,
                        responseData = responseResult
                    }.ToJson()
                });
            }
            else
            {
                COMHelper comHelper = new COMHelper(this.uiDispatcher);
                comHelper.InvokeJsCallBack(resultCallback, new object[]
                {
                    new {
                        statusCode = response.StatusCode,
                        responseData = string.Empty
                    }.ToJson()
                });
            }
#pragma warning restore CA1307
        }

        private async Task ReadAsBufferAsync(HttpResponseMessage response, object resultCallback)
        {
            if (response.StatusCode == HttpStatusCode.Ok)
            {
                IBuffer responseResult = await response.Content.ReadAsBufferAsync();

                using (DataReader dataReader = DataReader.FromBuffer(responseResult))
                {
                    // The body is decoded as UTF-8 whatever charset the response declares; in
                    // UTF-8 a code unit is one byte, so ReadString over the buffer's byte Length
                    // reads the whole body.
                    dataReader.UnicodeEncoding = UnicodeEncoding.Utf8;

                    string resultString = dataReader.ReadString(responseResult.Length);

                    COMHelper comHelper = new COMHelper(this.uiDispatcher);
                    comHelper.InvokeJsCallBack(resultCallback, new object[] { response.StatusCode, resultString });
                }
            }
            else
            {
                COMHelper comHelper = new COMHelper(this.uiDispatcher);
                comHelper.InvokeJsCallBack(resultCallback, new object[] { response.StatusCode, string.Empty });
            }
        }
    }

    /// <summary>
    /// Shape of the POST content JSON; JsonProperty maps the camelCase keys data, unicodeEncoding
    /// and contentType onto these properties.
    /// </summary>
    internal class HttpRequestContent
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("unicodeEncoding")]
        public int UnicodeEncoding { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }
    }
}
