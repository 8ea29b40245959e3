/*
 * Network contract. It has two synchronous connectivity checks and async calls that read an HTTP
 * response body or its headers, the headers as a name-to-values dictionary. DownloadToFileAsync
 * returns a plain bool, not a Task, and takes a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Network
{
    public interface INetworkAgent
    {
        bool IsInternetAvailable();

        bool IsInternetConnected();

        Task<string> GetHttpResponseAsStringAsync(Uri url);

        Task<Dictionary<string, IEnumerable<string>>> GetHttpResponseHeadersAsync(Uri url);

        bool DownloadToFileAsync(Uri downloadUrl, string targetFileLocation, CancellationToken cancelToken);
    }
}
