/*
 * Keeps a persisted list of Wi-Fi profiles, each marked safe or not and secure or not, and
 * publishes whether the current network is safe through NetworkIsSafeManager. Network change
 * notifications and enabling the feature add or refresh the connected Wi-Fi profile. The Delete,
 * Delete-All and Set-Safe commands edit the list, and the toast manager's keep-safe event marks
 * the current network safe. Every edit of the profile list happens under _lock and is followed by
 * SaveConfig.
 */
using BrivoRix.Entry.Events;
using BrivoRix.PayloadTypes.V2;
using BrivoRix.ContractHandlers.Shield;
using BrivoRix.Common;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;

namespace BrivoRix.ContractHandlers.SsidFencing
{
    public class SsidFencingContract : BaseFeatureContract<SsidFencingSettings>, INetworkChanged
    {
        private readonly INetworkManager _networkManager;
        private readonly ToastManager _toastManager;
        private readonly object _lock = new object();

        public SsidFencingContract(IStorage storage, INetworkManager networkManager, ToastManager toastManager) :
            base(SmartModesFeature.SsidFencing, storage)
        {
            _networkManager = networkManager;
            _toastManager = toastManager;
            // The toast manager raises this event; the handler marks the current network safe only
            // when the feature is enabled.
            _toastManager.OnSsidKeepSafe += OnSsidKeepSafe;

            Register("Delete", Delete);
            Register("Delete-All", DeleteAll);
            Register("Set-Safe", SetSafe);
        }

        protected override string MetricsName => "Ssid Fencing";

        public void NotifyNetworkChanged()
        {
            // Leaving Wi-Fi clears the published safety flag even while the feature is disabled. A
            // Wi-Fi connection adds or refreshes a profile only when the feature is enabled.
            if (_networkManager.IsConnectedToWifi())
            {
                if (Enabled)
                {
                    AddNewNetwork();
                }
            }
            else
            {
                NetworkIsSafeManager.IsNetworkSafety = false;
            }
        }

        protected override void Enable(bool enable)
        {
            if (enable)
            {
                if (_networkManager.IsConnectedToWifi())
                {
                    // AddNewNetwork does not check Enabled, so the profile can be recorded here
                    // before base.Enable runs.
                    AddNewNetwork();
                }
            }
            else
            {
                NetworkIsSafeManager.IsNetworkSafety = false;
            }
            
            base.Enable(enable);
        }

        protected override SsidFencingSettings GetDefaultSettings()
        {
            return new SsidFencingSettings { IsAutoSafety = false, SsidProfiles = new List<SsidProfile>() };
        }

        protected override bool ModifySettings(SsidFencingSettings newSettings, ref SsidFencingSettings oldSettings, string clientId, ref bool stopDefaultScan)
        {
            var hasUpdate = false;

            // Only IsAutoSafety is taken from the new settings, and any profiles in the payload
            // are ignored. The result is true only if that value changed, for example from false
            // to true; a null value leaves it as it is.
            OnAutoSafetyUpdated(newSettings.IsAutoSafety, ref oldSettings, ref hasUpdate);

            return hasUpdate;
        }

        protected override SsidFencingSettings SettingsDeserialize(string source)
        {
            return Serialization<SsidFencingSettings>.FromJson(source);
        }

        private void OnAutoSafetyUpdated(bool? value, ref SsidFencingSettings settings, ref bool hasUpdate)
        {
            if (value.HasValue && settings.IsAutoSafety != value)
            {
                hasUpdate = true;
                settings.IsAutoSafety = value;
            }
        }

        private void AddNewNetwork()
        {
            var ssid = _networkManager.GetConnectedNetwork();

            // With no network name, nothing is stored and the published safety flag is left
            // unchanged.
            if (string.IsNullOrEmpty(ssid))
            {
                return;
            }

            lock (_lock)
            {
                // If several profiles share the name, the last one is used.
                var network = Settings.SsidProfiles.LastOrDefault(p => p.Name == ssid);
                if (network == null)
                {
                    // A new network is safe only when auto-safety is on, with null counting as
                    // off. An unsafe new network triggers a toast.
                    network = new SsidProfile { Name = ssid, IsSafe = Settings.IsAutoSafety ?? false, IsSecure = _networkManager.IsNetworkSecure(ssid) };
                    Settings.SsidProfiles.Add(network);
                    CustomEventUtil.AddSsidProfileEvent(network);
                    if (!network.IsSafe)
                    {
                        _toastManager.SendToast(SmartModesToastType.SsidFencing);
                    }
                }
                else
                {
                    // A known network keeps its safe flag; only its security is read again from
                    // netsh.
                    network.IsSecure = _networkManager.IsNetworkSecure(ssid);
                }

                SaveConfig();

                NetworkIsSafeManager.IsNetworkSafety = network.IsSafe;
            }
        }

        private Response Delete(string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            var deletedSsid = Serialization<DeleteSsid>.FromJson(payload);
            lock (_lock)
            {
                // Every profile with that name is removed, and the reply carries the remaining
                // list as JSON. The published safety flag is not changed.
                Settings.SsidProfiles.RemoveAll(p => p.Name == deletedSsid.Name);
                SaveConfig();
                return new Response { Type = ResponseType.Success, Payload = Settings.SsidProfiles.ToJson() };
            }
        }

        private Response DeleteAll(string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            lock (_lock)
            {
                Settings.SsidProfiles.Clear();
                SaveConfig();
                return new Response { Type = ResponseType.Success, Payload = Settings.SsidProfiles.ToJson() };
            }
        }

        private Response SetSafe(string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            var safeSsid = Serialization<SafeSsid>.FromJson(payload);
            lock (_lock)
            {
                var profile = Settings.SsidProfiles.LastOrDefault(p => p.Name == safeSsid.Name);
                if (profile != null)
                {
                    profile.IsSafe = safeSsid.IsSafe;
                    SaveConfig();

                    // The published flag changes only when the feature is enabled and this profile
                    // is the connected network. Checking that runs netsh again while the lock is
                    // held.
                    if (Enabled)
                    {
                        if (_networkManager.GetConnectedNetwork() == safeSsid.Name)
                        {
                            NetworkIsSafeManager.IsNetworkSafety = safeSsid.IsSafe;
                        }
                    }
                }

                // An unknown name saves nothing and returns a null payload.
                return new Response { Type = ResponseType.Success, Payload = profile?.ToJson() };
            }
        }

        private void OnSsidKeepSafe()
        {
            if (Enabled)
            {
                // The network name is read outside the lock. If no profile matches it, the event
                // changes nothing.
                var ssid = _networkManager.GetConnectedNetwork();
                lock (_lock)
                {
                    var network = Settings.SsidProfiles.LastOrDefault(p => p.Name == ssid);
                    if (network != null)
                    {
                        network.IsSafe = true;
                        SaveConfig();

                        CustomEventUtil.UpdateSsidProfileEvent(new SafeSsid { Name = ssid, IsSafe = true });

                        NetworkIsSafeManager.IsNetworkSafety = network.IsSafe;
                    }
                }
            }
        }
    }
}
