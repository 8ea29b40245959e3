/*
 * Posts string content to a URL with cancellation, returning a pair of text and integer.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DraneVo.Features.Metrics.Utilities
{
    internal interface IWebRequestAgent
    {
        Task<Tuple<string, int>> PostAsync(Uri url, StringContent content, CancellationToken cancellationToken);
    }
}
