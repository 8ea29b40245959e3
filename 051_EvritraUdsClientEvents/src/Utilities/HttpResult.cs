namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Delivers the results of an http call to server, including the contents of the content body if success.
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpResult"/> class.
        /// </summary>
        /// <param name="statusCode">Contains an http status code.</param>
        /// <param name="content">Contains content if the status code is successful.</param>
        public HttpResult(int statusCode, string content)
        {
            // The status is kept even on failure; Content is null for non-success and 304
            // responses.
            StatusCode = statusCode;
            Content = content;
        }

        /// <summary>
        /// Gets a value indicating whether the status code is success.
        /// Success is determined as codes 200 to 299.
        /// </summary>
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;

        /// <summary>
        /// Gets the status code returned from the call.
        /// </summary>
        public int? StatusCode { get; }

        /// <summary>
        /// Gets the content resulting from the call.
        /// </summary>
        public string Content { get; }

        /// <summary>
        /// Gets and sets the Etag if applicable on the response.
        /// </summary>
        public string HeaderEtag { get; set; }
    }
}
