using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Utils
{
    /// <summary>
    /// An intrerface of http broker
    /// </summary>
    public interface IHttpBroker
    {

        /// <summary>
        /// Make a post request asynchronously
        /// </summary>
        Task<HttpStatusCode> MakePostRequestAsync(Uri url, string content, CancellationToken cancellationToken);
    }
}
