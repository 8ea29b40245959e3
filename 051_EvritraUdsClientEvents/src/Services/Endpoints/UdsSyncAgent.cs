using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.Uds.ClientEvents.Services.Endpoints;

/// <summary>
/// Handles serializing and transmitting events to a UDS server.
/// </summary>
public class UdsSyncAgent
{
    private readonly IHttpClient _httpClient;
    private readonly ILogger _logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="httpClient"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public UdsSyncAgent(IHttpClient httpClient, ILogger logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient)); ;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    /// <summary>
    /// Sends some event records to the UDS server.
    /// </summary>
    /// <param name="events"></param>
    /// <returns></returns>
    public async Task<SendResult> SendAsync(IEnumerable<BundledEventRecord> events, Uri path)
    {
        // Nothing to send counts as success, so callers treat an empty queue as synchronized.
        if (events == null || !events.Any())
        {
            return SendResult.Success;
        }

        try
        {
            // Create a payload object used to send a bundle of events to the UDS server.
            var post = new UdsEventPost(events.Select(x => new UdsBundle(x)));

            var postData = GetPostData(post);

            // If the size is acceptable go ahead and send it.
            if (postData.postSizeBytes < Constants.MaxUdsPostSizeInBytes)
            {
                _logger.LogInformation($"Sending post, size is good already {postData.postSizeBytes} bytes. {post.GetSafeDescription()}.");
                return await this.SendPostAsync(postData.json, path);
            }


            // This means the payload we send is too big.
            _logger.LogWarning($"Post is too big. Size:{postData.postSizeBytes}. " +
                $"It needs to be split into bundles smaller than {Constants.MaxUdsPostSizeInBytes}. {post.GetSafeDescription()}.");

            var smallerBundles = UdsBundleTransformer.SplitBundlesUntilCorrectSize(post.Bundles, _logger);

            List<SendResult> sendResults = new List<SendResult>();

            // Split the bundle up and send them one at a time. If we can't send all of them, keep track of which ones were successful and report back accurately.
            foreach (var bundle in smallerBundles)
            {
                var split = new UdsEventPost(bundle);

                var splitPostData = GetPostData(split);

                // Only logged; the batch is still sent.
                if (splitPostData.postSizeBytes > UdsBundleTransformer.PaddedMaxBundleSizeBytes)
                {
                    // This should not happen now.
                    _logger.LogError($"Post is still too big after splitting. This should not happen. Size: {splitPostData.postSizeBytes}.  {split.GetSafeDescription()}");
                }


                var result = await this.SendPostAsync(splitPostData.json, path);

                // if the first result is not a success and we haven't had any successes yet, return immediately. Nothing got sent
                if (result != SendResult.Success && !sendResults.Any(x => x == SendResult.Success))
                {
                    return result;
                }

                sendResults.Add(result);
            }

            var resultsString = string.Join(", ", sendResults.Select(x => x.ToString()));

            _logger.LogInformation("Granular batch results: " + resultsString);

            // Client problems outrank server problems when both occur across batches.
            if (sendResults.Any(x => x == SendResult.ClientProblem))
            {
                // something in our power could fix this.
                return SendResult.ClientProblem;
            }

            if (sendResults.Any(x => x == SendResult.ServerProblem))
            {
                // retry that batch only, nothing in our power would fix this.
                return SendResult.ServerProblem;
            }

            return SendResult.Success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to send post. {ex.Message}");
            return SendResult.ClientProblem;
        }
    }

    /// <summary>
    /// Sends a post to UDS and returns the outcome of the send.
    /// </summary>
    /// <param name="post"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    private async Task<SendResult> SendPostAsync(string post, Uri path)
    {
        try
        {
            // Send a request to the UDS Submission API to submit a bundle of events.
            var result = await _httpClient.PostAsync(path, post);

            // Process the response and decide what to do
            if (result.IsSuccess)
            {
                return SendResult.Success;
            }

            // 429 and 5xx are treated as transient server-side conditions; other non-success
            // codes, including 3xx, count as client problems.
            if (result.StatusCode.Value == 429 || result.StatusCode.Value >= 500)
            {
                return SendResult.ServerProblem;
            }

            if (result.StatusCode.Value >= 400)
            {
                _logger.LogWarning($"Error information for result {result.StatusCode.Value}");

                return SendResult.ClientProblem;
            }
            else
            {
                return SendResult.ClientProblem;
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError($"Failed to send post. {ex.Message}");
            return SendResult.ClientProblem;
        }
    }

    private (string json, int postSizeBytes) GetPostData(UdsEventPost post)
    {
        var json = JsonTools.Serialize(post);
        // Same UTF-16 measure as the transformer, so limits compare like with like.
        var jsonSize = Encoding.Unicode.GetByteCount(json);
        return (json, jsonSize);
    }

}
