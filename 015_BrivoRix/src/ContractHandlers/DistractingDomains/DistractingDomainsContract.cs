/*
 * Keeps a settings list of blocked domains and drives a browser monitor from the entries that are
 * switched on, while reporting liveness to a keep-alive manager. Turning the feature on signals
 * the keep-alive manager and starts the monitor with the parsed enabled domains. Turning it off
 * stops the monitor and cancels keep-alive. Each settings update applies at most one change: it
 * adds one entry that has no Id, or it edits or deletes one stored entry matched by Id. When the
 * feature is on, the monitor's list is then reset.
 */
using Evritra.VantageService.Utilities;
using BrivoRix.Common;
using BrivoRix.ContractHandlers.Focus;
using BrivoRix.PayloadTypes;
using BrivoRix.PayloadTypes.V2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoRix.ContractHandlers.DistractingDomains
{
    public class DistractingDomainsContract : BaseFeatureContract<DistractingDomainsSettings>, IFeatureKeepAlive
    {
        private readonly IBrowserMonitor _browserMonitor;
        private readonly IKeepAliveManager _keepAliveManager;
        /// <summary>
        /// The feature is registered with the keep-alive manager before Start can call Alive. If
        /// the stored state is already on, monitoring begins as soon as the object is built.
        /// </summary>
        public DistractingDomainsContract(IStorage storage, IBrowserMonitor browserMonitor, IKeepAliveManager keepAliveManager) : base(SmartModesFeature.DistractingDomains, storage)
        {
            _browserMonitor = browserMonitor;
            _keepAliveManager = keepAliveManager;
            _keepAliveManager.AddFeature(this);
            if (Enabled)
            {
                Start();
            }
        }

        protected override string MetricsName => "Distracting Domains";

        /// <summary>
        /// The monitor is started or stopped before the base class records the new state.
        /// </summary>
        protected override void Enable(bool enable)
        {
            if (enable)
            {
                Start();
            }
            else
            {
                Stop();
            }

            base.Enable(enable);
        }

        protected override DistractingDomainsSettings GetDefaultSettings()
        {
            
            return new DistractingDomainsSettings()
            {
                Domains = GetDefaultBlockedDomains(),
            };
        }

        /// <summary>
        /// The stored settings are edited in place through the ref parameter. The result is true
        /// only when OnBlockedDomainsUpdated reports an update.
        /// </summary>
        protected override bool ModifySettings(DistractingDomainsSettings newSettings,
                                      ref DistractingDomainsSettings oldSettings,
                                      string clientId,
                                      ref bool stopDefaultScan)
        {
            var settingChanged = false;
            OnBlockedDomainsUpdated(newSettings.Domains, ref oldSettings, ref settingChanged);

            return settingChanged;
        }

        protected override DistractingDomainsSettings SettingsDeserialize(string source)
        {
            return SerializeUtil.Serialization<DistractingDomainsSettings>.FromJson(source);
        }
        /// <summary>
        /// Only entries whose Enable is true reach the monitor, so a fresh default list starts it
        /// with nothing blocked.
        /// </summary>
        private void Start()
        {
            _keepAliveManager.Alive();
            _browserMonitor.Start(GetDomainList(Settings.Domains));
        }

        private void Stop()
        {
            _browserMonitor.Stop();
            _keepAliveManager.Cancel();
        }
        /// <summary>
        /// The four-entry list is used only when the geo is not "cn" and the vantage type is not
        /// Baiying; otherwise the three-entry list is used. Ids run from 1 with no gaps, and every
        /// entry is off.
        /// </summary>
        private List<BlockedDomain> GetDefaultBlockedDomains()
        {

            if (Evritra.VantageService.Utilities.DeviceInformation.Device.Os.CurrentGeo.ToLowerInvariant() != "cn" && AdaptiveModesEnvironment.GetVantageType(false) != VantageType.Baiying)
            {
                return new List<BlockedDomain>(){
                    new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id = 1,
                Url = "youtube.com"
            },
            new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id = 2,
                Url = "twitter.com"
            },
            new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id =3,
                Url = "instagram.com"
            },

            new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id = 4,
                Url = "facebook.com"
            }
        };
            }
            else
            {
                return new List<BlockedDomain>(){
                    new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id = 1,
                Url = "douyin.com"
            },
            new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id = 2,
                Url = "weibo.com"
            },
            new BlockedDomain()
            {
                Deleted = false,
                Enable = false,
                Id =3,
                Url = "douyu.com"
            }
            };

            }
        }

        private void OnBlockedDomainsUpdated(IEnumerable<BlockedDomain> value, ref DistractingDomainsSettings settings, ref bool hasUpdate)
        {
            // An empty or null request is ignored. A request with an entry lacking an Id is also
            // ignored when exactly 30 entries are stored.
            if (value == null || !value.Any() || (settings.Domains?.Count == 30 && value.Any(x => !x.Id.HasValue)))
            {
                return;
            }
            // Only the first entry without an Id is added, and the rest of the request is ignored.
            var newDomain = value.FirstOrDefault(d => !d.Id.HasValue);
            if (newDomain != null)
            {
                // An entry with a null Url is not added.
                if (newDomain.Url == null || !DomainUtil.ValidateUrlWithRegex(newDomain.Url) || newDomain.Url.Length > 2048)
                {
                    return;
                }

                // Urls are compared as exact strings, so a Url already stored is not added a
                // second time.
                int urlRepeatCount = settings.Domains?.Count(x => x.Url == newDomain.Url) ?? 0;
                if (urlRepeatCount > 0)
                {
                    return;
                }
                // The new Id is one more than the last stored entry's Id, not one more than the
                // count. For example, stored Ids 1, 2 and 4 give 5, and an empty list gives 1.
                newDomain.Id = settings.Domains?.Count > 0
                    ? settings.Domains?.LastOrDefault()?.Id + 1
                    : 1;
                // Added entries start switched on, unlike the defaults.
                newDomain.Enable = true;
                settings.Domains?.Add(newDomain);
            }
            else
            {
                // Entries that exactly match a stored one are skipped. The first entry that
                // differs makes one change and breaks, or ends the update with nothing reported.
                foreach (var domain in value)
                {
                    var item = settings.Domains.FirstOrDefault(d => d.Id == domain.Id && d.Url == domain.Url && d.Enable == domain.Enable && d.Deleted == domain.Deleted);
                    if (item != null)
                    {
                        continue;
                    }
                    // One invalid Url abandons the whole update, including entries that come after
                    // it.
                    if (domain.Url != null && (!DomainUtil.ValidateUrlWithRegex(domain.Url) || domain.Url.Length > 2048))
                    {
                        return;
                    }
                    if ((settings.Domains ?.Count ?? 0) > 0)
                    {
                        var storedDomain = settings.Domains?.SingleOrDefault(x => x.Id == domain.Id);
                        if (storedDomain != null)
                        {
                            // Checks run in order: delete first, then the Enable toggle, then the
                            // Url. For example, an entry for Id 2 with both a new Enable and a new
                            // Url only toggles Enable.
                            if (domain.Deleted == true)
                            {
                                settings.Domains?.Remove(settings.Domains?.SingleOrDefault(x => x.Id == domain.Id));
                                break;
                            }
                            if (domain.Enable != null && domain.Enable != storedDomain.Enable)
                            {
                                storedDomain.Enable = domain.Enable;
                                break;
                            }

                            // A Url that another Id already uses is rejected, so Urls stay unique
                            // across Ids; a null Url is not stored.
                            if (domain.Url == null || settings.Domains?.SingleOrDefault(x => x.Id != domain.Id && x.Url == domain.Url) != null)
                            {
                                return;
                            }
                            storedDomain.Url = domain.Url;
                            break;
                        }
                        else
                        {
                            // An Id that is not stored abandons the update.
                            return;
                        }
                    }
                    else
                    {
                        // With no stored entries, edits by Id have nothing to match.
                        return;
                    }
                }
            }

            // When the feature is off, the monitor is left alone, and Start reads the saved list
            // later.
            if (Enabled)
            {
                _browserMonitor.ResetBlackDomains(GetDomainList(settings.Domains));
            }

            // This line is also reached when every entry matches a stored one, because the loop
            // then ends without a return.
            hasUpdate = true;
        }

        /// <summary>
        /// Only entries whose Enable is true are kept, and each Url is reduced through
        /// DomainUtil.ParseDomain. A null list gives null.
        /// </summary>
        private IEnumerable<string> GetDomainList(IEnumerable<BlockedDomain> domains)
        {
            return domains?.Where(x => x.Enable == true).Select(s => DomainUtil.ParseDomain(s.Url));
        }
    }
}
