using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;

using Microsoft.Extensions.Logging;

namespace Evritra.Uds.ClientEvents.Services
{
    /// <summary>
    /// Supplies the event policy from an in-memory cache, the local database or the cloud, in that
    /// order.
    /// </summary>
    public class PolicyAgent
    {
        private readonly IHttpClient _http;
        private readonly ILogger _logger;
        private readonly IValidator _validator;
        private readonly CloudDetails _cloud;
        private readonly PolicyRepository _policyHistoryRepo;

        private CachablePolicy _inMemoryCachedPolicy;

        public PolicyAgent(IHttpClient http, IValidator validator, PolicyRepository policyRepo, CloudDetails cloud, ILogger logger)
        {
            this._http = http ?? throw new ArgumentNullException(nameof(http));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._policyHistoryRepo = policyRepo ?? throw new ArgumentNullException(nameof(policyRepo));
            this._cloud = cloud ?? throw new ArgumentNullException(nameof(cloud));
            this._validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        /// <summary>
        /// Returns a policy object that represents the current policy configuration.
        /// </summary>
        /// <remarks>
        /// When attempting to get the current policy:
        /// If the current cached policy still IsActive, will return the current cached policy.
        /// Else, will go to the policy persistence layer to try and get a local cache, and set the cached policy.
        ///       If there is a persist policy object, but it IsActive, try and update from the cloud and return that updated policy (or the old one if not available from the cloud).
        ///       If there is no persisted policy, then try and get one from the cloud.
        /// </remarks>
        /// <returns></returns>
        public async Task<EventPolicy> GetPolicyAsync()
        {
            // check for in memory first.
            if (_inMemoryCachedPolicy != null)
            {
                // A fresh in-memory policy skips both database and network; once older than
                // InMemoryPolicyCacheDuration it is kept as a fallback while a newer one is
                // fetched.
                if (!_inMemoryCachedPolicy.IsOld())
                {
                    _logger.LogDebug("Returning in-memory cached policy, it is not too old." + $"Age: {_inMemoryCachedPolicy.GetAge().TotalHours} hours.");
                    return _inMemoryCachedPolicy.Policy;
                }
                else
                {
                    _logger.LogInformation("In-Memory cache is available but it is old, so will try to get fresh. " + $"Age: {_inMemoryCachedPolicy.GetAge().TotalHours} hours.");
                }
            }

            // Check local (database) for cached policy
            var policyRecord = GetPolicyFromLocalDatabase();
            // A stored record is used only for its ETag, so the cloud can answer 304 and the
            // stored JWT can be reused without downloading it again.
            if (policyRecord != null && !string.IsNullOrWhiteSpace(policyRecord.PolicyJwt) && !string.IsNullOrWhiteSpace(policyRecord.ETag))
            {
                // Since there is a record in local, there must have been a prior check that was successful and as such the content should be valid.
                var oldPolicy = ValidateAndExtract(policyRecord.PolicyJwt);
                // A stored JWT that now fails validation drops through to a full fetch without an
                // ETag.
                if (oldPolicy == null)
                {
                    _logger.LogWarning($"Cached policy ID {policyRecord.InternalId} has null policy or was not valid");
                }
                else
                {
                    var oldCachablePolicy = new CachablePolicy(oldPolicy, policyRecord.ETag, policyRecord.PolicyJwt);
                    var freshPolicyResult = await GetPolicyFromCloudAsync(oldCachablePolicy);
                    if (freshPolicyResult != null && freshPolicyResult.Policy != null)
                    {
                        // Even an unchanged 304 result resets the in-memory cache, giving it a new
                        // CacheDate and a full duration.
                        _inMemoryCachedPolicy = freshPolicyResult;

                        // They may have gotten the old if there was no new policy
                        // So we only is if there is a new etag and inserted
                        if (!string.IsNullOrWhiteSpace(freshPolicyResult.Etag)
                            && oldCachablePolicy.Etag != freshPolicyResult.Etag)
                        {
                            // The database is written only when the ETag changed, so a 304 adds no
                            // duplicate record.
                            AddPolicyToLocalDatabase(freshPolicyResult);
                        }
                        return freshPolicyResult.Policy;
                    }
                }
            }

            // Could have had an etag but if other calls fail, just get a fresh policy from the cloud.
            var gotPermWithNoEtag = await GetPolicyFromCloudAsync();
            if (gotPermWithNoEtag?.Policy != null)
            {
                _inMemoryCachedPolicy = gotPermWithNoEtag;

                // Without an ETag a stored record could never be reused, since
                // GetPolicyFromLocalDatabase rejects records with an empty ETag.
                if (string.IsNullOrEmpty(gotPermWithNoEtag.Etag))
                {
                    _logger.LogWarning("Will not persist policy in DB because there is no etag");
                }
                else
                {
                    // Moment of truth
                    AddPolicyToLocalDatabase(gotPermWithNoEtag);
                }

                return gotPermWithNoEtag.Policy;
            }

            // Okay so got a null back, but if      there is a cached policy, perhaps it is still available?
            _logger.LogError("Unable to get policy from cloud");
            // An old in-memory policy beats returning null when the cloud is unreachable.
            if (_inMemoryCachedPolicy?.Policy != null)
            {
                _logger.LogInformation("Unable to get policy from cloud, but in memory cache is available, so will use that");
                return _inMemoryCachedPolicy.Policy;
            }

            _logger.LogWarning("Unable to get policy from anywhere.");
            return null;
        }

        private Task<CachablePolicy> GetPolicyFromCloudAsync()
        {
            return GetPolicyFromCloudAsync(null);
        }

        /// <summary>
        /// A 304 is honored only when an ETag was sent; any other status with a body is treated as
        /// a policy JWT.
        /// </summary>
        private async Task<CachablePolicy> GetPolicyFromCloudAsync(CachablePolicy previousPolicy)
        {
            var cloudPolicyUrl = _cloud.PolicyLocation;

            //Send request.
            var response = await _http.MakeGetRequestAsync(cloudPolicyUrl, previousPolicy?.Etag);

            if (response == null)
            {
                _logger.LogError($"Got absolutely nothing back from {cloudPolicyUrl}");
                return null;
            }

            // 304 means that it is not modified.
            // They were trying to get a policy using an etag, but this etag is not changed, so, they should
            // just use the one we gave them.
            if (previousPolicy != null && response.StatusCode == 304)
            {
                _logger.LogInformation($"Response from to {cloudPolicyUrl} was 304 not modified, using etag {previousPolicy.Etag}");
                return previousPolicy;
            }

            // Try and extract a policy. If the content is empty, then a null policy is returned to indicate no policy.
            if (string.IsNullOrEmpty(response.Content))
            {
                _logger.LogError($"Unable to get policy from cloud. Code: {response.StatusCode}");
                return null;
            }

            try
            {
                // Validation failure returns null here instead of throwing, which gives a
                // CachablePolicy whose Policy is null; callers check Policy as well as the result.
                var policy = ValidateAndExtract(response.Content);

                _logger.LogDebug($"Got a fresh policy from the cloud. Length: {response.Content.Length} " +
                                $"eTag:{response.HeaderEtag}.  Old eTag: {previousPolicy?.Etag ?? "<NULL>"}");

                return new CachablePolicy()
                {
                    Policy = policy,
                    PolicyJwt = response.Content,
                    Etag = response.HeaderEtag
                };
            }
            catch (Exception e)
            {
                // Log about the unable to validate response from HTTP and then fall through
                _logger.LogError("Unable to deserialize received policy response. " + e.Message);
            }

            return null;
        }

        public async Task<ProductPolicy> GetProductPolicyAsync(string productName)
        {
            var policy = await GetPolicyAsync();
            // Product ids match without regard to case; null is returned when no policy or product
            // matches.
            return policy?.Products?.FirstOrDefault(x => x.Id != null && x.Id.Equals(productName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null for a bad signature or empty body and throws for empty input or a token
        /// with no second segment.
        /// </summary>
        private EventPolicy ValidateAndExtract(string jwt)
        {
            if (string.IsNullOrWhiteSpace(jwt))
            {
                throw new ArgumentNullException(nameof(jwt), "JWT cannot be null or empty");
            }

            if (!_validator.ValidateToken(jwt))
            {
                _logger.LogError("Policy JWT signature is invalid. " + $"{jwt.Length} ");
                return null;
            }

            var parts = jwt.Split('.');
            // The payload is the second dot-separated segment of the JWT.
            var jwtBody = parts[1];
            if (string.IsNullOrWhiteSpace(jwtBody))
            {
                _logger.LogError("Policy JWT body is empty");
                return null;
            }

            // The result is the decoded JSON text of the payload.
            var bodyDecoded = StringUtility.Base64UrlDecodeAsString(jwtBody);
            if (string.IsNullOrEmpty(bodyDecoded))
            {
                _logger.LogError("Base-64 Decoded JWT body is empty");
                return null;
            }

            return JsonTools.Deserialize<EventPolicy>(bodyDecoded);
        }

        private void AddPolicyToLocalDatabase(CachablePolicy cachablePolicy)
        {
            // Records without an ETag are refused, matching the rule enforced when reading them
            // back.
            if (cachablePolicy == null || cachablePolicy.Policy == null || string.IsNullOrWhiteSpace(cachablePolicy.Etag))
            {
                _logger.LogError("Unable to add policy to local database because it is null or etag is null");
                return;
            }
            _logger.LogInformation($"Adding policy to persisted cache. Etag={cachablePolicy.Etag}.  Size {cachablePolicy.PolicyJwt.Length}");
            try
            {
                // Storage errors are logged and swallowed so a failed write does not stop the
                // fetched policy from being returned.
                _policyHistoryRepo.AddRecord(new PolicyRepository.PolicyRecord(cachablePolicy.PolicyJwt, cachablePolicy.Etag));
            }
            catch (Exception)
            {
                _logger.LogError("Unexpected error while caching policy record.");
            }
        }

        /// <summary>
        /// Gets the latest policy from local cache.
        /// </summary>
        /// <returns></returns>
        internal PolicyRepository.PolicyRecord GetPolicyFromLocalDatabase()
        {
            // Only the newest record is considered; an unusable newest record is not replaced by
            // an older one.
            var record = _policyHistoryRepo.GetMostRecentRecord();
            if (record == null)
            {
                _logger.LogWarning("No cached policy found in local DB");
                return null;
            }
            if (string.IsNullOrWhiteSpace(record.PolicyJwt))
            {
                _logger.LogWarning($"Retrieved policy ID {record.InternalId} from DB but JWT is invalid so will not use.");
                return null;
            }
            if (string.IsNullOrWhiteSpace(record.ETag))
            {
                _logger.LogWarning($"Retrieved policy ID {record.InternalId} from DB but etag is empty so will not use.");
                return null;
            }
            _logger.LogDebug($"Retrieved policy ID {record.InternalId} from DB. Etag={record.ETag}.  Size {record.PolicyJwt.Length}");

            return record;
        }

        /// <summary>
        /// A policy together with the raw JWT and ETag it came from; the age counts from
        /// construction, not from the time the server issued it.
        /// </summary>
        public class CachablePolicy
        {
            public CachablePolicy()
            {
                CacheDate = DateTime.UtcNow;
            }
            public CachablePolicy(EventPolicy policy, string eTag, string jwt)
            {
                Policy = policy;
                Etag = eTag;
                PolicyJwt = jwt;
                CacheDate = DateTime.UtcNow;
            }
            public EventPolicy Policy { get; set; }
            public string PolicyJwt { get; set; }
            public string Etag { get; set; }

            public DateTime CacheDate { get; set; }

            public TimeSpan GetAge()
            {
                return DateTime.UtcNow - CacheDate;
            }
            public bool IsOld()
            {
                return GetAge() > Constants.InMemoryPolicyCacheDuration;
            }
        }
    }
}
