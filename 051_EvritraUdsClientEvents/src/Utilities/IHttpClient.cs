/*
 * Wraps HTTP access: GET with or without an ETag, POST of string content, fetching an ETag, and a
 * check for an internet connection.
 */
using System;
using System.Threading.Tasks;

namespace Evritra.Uds.ClientEvents.Utilities
{
    public interface IHttpClient
    {
        Task<HttpResult> MakeGetRequestAsync(Uri uri);

        Task<HttpResult> MakeGetRequestAsync(Uri uri, string eTag);

        Task<HttpResult> PostAsync(Uri uri, string content);

        Task<string> GetEtagAsync(Uri uri);

        bool IsConnectedToInternet();
    }
}
