/*
 * Keeps a ranked list of VPN clients in the feature's persisted settings and launches the client
 * marked as default when the feature is enabled or the network changes. The constructor maps four
 * command names to handlers. The handlers list installed apps not yet in the VPN list, rebuild the
 * list from installed apps, add apps as local entries, or delete one entry. Those handlers share
 * Settings.VpnClients, change it and then persist it through SaveConfig. ModifySettings merges
 * incoming settings into the stored ones through three update helpers and reports whether anything
 * changed.
 */
namespace BrivoRix.ContractHandlers.AutoPromptVPN
{
    using BrivoRix.Common;
    using BrivoRix.ContractHandlers.Shield;
    using BrivoRix.PayloadTypes;
    using BrivoRix.PayloadTypes.V2;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Contract;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AutoPromptVPNContract : BaseFeatureContract<AutoPromptVPNSettings>, INetworkChanged
    {
        /// <summary>
        /// Page size for the progress responses sent by GetApps and Scan.
        /// </summary>
        private const int MAXRESPONSECOUNT = 30;
        private readonly INetworkManager _networkManager;
        private readonly IAppManager _appManager;

        public AutoPromptVPNContract(IStorage storage, IAppManager appManager, INetworkManager networkManager)
            : base(SmartModesFeature.AutoPromptVPN, storage)
        {
            this._networkManager = networkManager;
            this._appManager = appManager;

            // The strings are the command names that clients send; each maps to a handler with the
            // same signature.
            this.Register("Get-Apps", GetApps);
            this.Register("Scan-VpnClients", Scan);
            this.Register("Add-Apps", AddApps);
            this.Register("Delete-Vpn", DeleteVPN);
        }
        /// <summary>
        /// Trigger launch VPN on Network change.
        /// </summary>
        public void NotifyNetworkChanged()
        {
            LogUtil.Logger.Info($"NotifyNetworkChanged");
            // A launch needs both conditions: the feature is enabled and NetworkIsSafeManager does
            // not report the current network as safe.
            if (this.Enabled)
            {
                if (!NetworkIsSafeManager.IsNetworkSafety)
                {
                    LaunchVPN(Settings);
                }
            }
        }

        protected override string MetricsName => "Auto-Prompt VPN";

        /// <summary>
        /// A missing value in settings counts as false.
        /// </summary>
        protected override bool IsEnableUnsafe => Settings.IsEnableUnsafe ?? false;


        public Response GetApps(string payload, string clientId, Action<Response> reportProgress, ref bool stopDefaultScan)
        {
            LogUtil.Logger.Info($"GetApps");
            Response response = new Response() 
            { 
                Type = ResponseType.Standalone, 
                Payload = string.Empty 
            };

            List<AppInfo> appList = this._appManager.GetAllApps().OrderBy(p => p.Name).ToList();

            LogUtil.Logger.Info($"GetApps Count - {appList.Count}");

            // Apps whose name matches an existing VPN entry, ignoring case, are left out, so only
            // candidates for Add-Apps are listed.
            List<AppInfo> filteredApps = appList
                .Where(p => Settings.VpnClients.All(q => q.Name.ToLowerInvariant() != p.Name.ToLowerInvariant())).OrderBy(p => p.Name).ToList();

            var skipCount = 0;

            // The do-while always sends at least one page, even an empty one when there are no
            // apps. With 65 apps, skipCount goes 0, 30, 60, giving pages of 30, 30 and 5, and
            // stops at 90. With exactly 60 apps, the `<=` test also sends a third, empty page.
            do
            {
                var apps = filteredApps.Skip(skipCount).Take(MAXRESPONSECOUNT);
                skipCount += MAXRESPONSECOUNT;
                if (reportProgress != null)
                {
                    reportProgress(new Response
                    {
                        Type = ResponseType.Progress,
                        Payload = apps.ToJson()
                    });
                }
            } while (skipCount <= filteredApps.Count());

            // The data goes out only through reportProgress. When no callback is given, the caller
            // gets just this empty standalone response.
            return response;
        }

        public Response Scan(string payload, string clientId, Action<Response> reportProgress, ref bool stopDefaultScan)
        {
            LogUtil.Logger.Info($"Scan");
            // The list is rebuilt and saved before paging, so the pages sent reflect the persisted
            // state.
            RefreshInstalledVPNClients();
            //save vpn list to disk
            SaveConfig();
            var skipCount = 0;
            do
            {
                var vpns = Settings.VpnClients.Skip(skipCount).Take(MAXRESPONSECOUNT);
                skipCount += MAXRESPONSECOUNT;
                if (reportProgress != null)
                {
                    reportProgress(new Response
                    {
                        Type = ResponseType.Progress,
                        Payload = vpns.ToJson()
                    });
                }
            } while (skipCount <= Settings.VpnClients.Count());

            return new Response() { Type = ResponseType.Standalone, Payload = string.Empty };
        }

        public Response AddApps(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            LogUtil.Logger.Info($"AddApps");
            var appList = Serialization<AppList>.FromJson(payload);
            // An empty selection is answered with error code 404 and leaves settings unchanged.
            if (appList.AppInfos.Count <= 0)
            {
                return new Response()
                {
                    ErrorCode = 404,
                };
            }

            // New entries are ranked after every existing one. For example, if the existing ranks
            // are -1, 3 and 5, two added apps get 6 and 7.
            int maxRank = Settings.VpnClients.Count <= 0 ? 0 : Settings.VpnClients.Max(vpn => vpn.Rank.Value);

            appList.AppInfos.ForEach(appInfo =>
            {
                // An app whose name already exists, ignoring case, is skipped, so repeating an add
                // creates no duplicates.
                if (Settings.VpnClients.FirstOrDefault(vpn => vpn.Name.Equals(appInfo.Name, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    Settings.VpnClients.Add(new VpnClient()
                    {
                        Id = appInfo.Id,
                        Name = appInfo.Name,
                        Icon = appInfo.Icon,
                        VPNType = Vpntype.Local,
                        Rank = ++maxRank,
                        IsDefault = false,
                    });
                }
            });

            // Sort order: the default entry first, then PreDefined, Local and Windows types. LINQ
            // ordering is stable, so ties keep their insertion order.
            Settings.VpnClients = Settings.VpnClients.OrderByDescending(x => x.IsDefault).ThenByDescending(x => x.VPNType == Vpntype.PreDefined)
                .ThenByDescending(x => x.VPNType == Vpntype.Local).ThenByDescending(x => x.VPNType == Vpntype.Windows).ToList();

            //save vpn list to disk
            SaveConfig();

            // The reply carries the whole settings object as JSON, not just the list.
            return new Response()
            {
                Payload = Settings.ToJson(),
            };
        }

        public Response DeleteVPN(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            var vpnToDelete = Serialization<VpnClient>.FromJson(payload);
            LogUtil.Logger.Info($"DeleteVPN-{vpnToDelete.Name}");
            

            // The name match here is case-sensitive, unlike in the add and scan paths.
            // SingleOrDefault throws if two entries share the name. When nothing matches, Remove
            // is given null and removes nothing.
            this.Settings.VpnClients?.Remove(this.Settings.VpnClients?.SingleOrDefault(x => x.Name == vpnToDelete.Name));
            // The deleted name is recorded so that RefreshInstalledVPNClients does not re-add it
            // as a predefined client.
            this.Settings.DeletedVpnList?.Add(vpnToDelete.Name);

                
            //save vpn list to disk
            SaveConfig();

            return new Response()
            {
                Payload = Settings.ToJson(),
            };
        }

        protected override void Enable(bool enable)
        {
            if (enable)
            {
                // The launch is attempted before the base class records the enabled state.
                LaunchVPN(Settings);
            }

            base.Enable(enable);
        }

        protected override AutoPromptVPNSettings GetDefaultSettings()
        {
            // Empty lists are created here because later code enumerates VpnClients and
            // DeletedVpnList directly.
            return new AutoPromptVPNSettings()
            {
                PromptForPublicNetwork = false,
                DeletedVpnList = new List<string>(),
                VpnClients = new List<VpnClient>(),
                IsEnableUnsafe = false
            };
        }

        protected override bool ModifySettings(AutoPromptVPNSettings newSettings, ref AutoPromptVPNSettings oldSettings, string clientId, ref bool stopDefaultScan)
        {
            // Each helper writes into oldSettings and sets hasUpdate only when its value differs.
            // The result is true if any of the three changed.
            var hasUpdate = false;
            OnPromptVPNActionsUpdated(newSettings.PromptForPublicNetwork, ref oldSettings, ref hasUpdate);
            OnDefaultVPNUpdated(newSettings.VpnClients, ref oldSettings, ref hasUpdate);
            OnEnableUnsafeUpdated(newSettings.IsEnableUnsafe, ref oldSettings, ref hasUpdate);
            return hasUpdate;
        }

        protected override AutoPromptVPNSettings SettingsDeserialize(string source)
        {
            return Serialization<AutoPromptVPNSettings>.FromJson(source);
        }

        private void OnPromptVPNActionsUpdated(bool? value, ref AutoPromptVPNSettings settings, ref bool hasUpdate)
        {
            LogUtil.Logger.Info("OnPromptVPNActionsUpdated");
            try
            {
                // A null value means the caller sent no change for this field.
                if (value.HasValue && settings.PromptForPublicNetwork != value)
                {
                    hasUpdate = true;
                    settings.PromptForPublicNetwork = value;
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error($"Exception in OnPromptVPNActionsUpdated: {exception.Message}");
            }
        }

        private void OnDefaultVPNUpdated(List<VpnClient> newVpnClients, ref AutoPromptVPNSettings settings, ref bool hasUpdate)
        {
            var oldVpnClients = settings.VpnClients;
            LogUtil.Logger.Info("OnDefaultVPNUpdated");
            // An empty new or old list ends the update. A null list makes the comparison false, so
            // it does not return here.
            if ((newVpnClients?.Count <= 0) || (oldVpnClients?.Count <= 0))
            {
                LogUtil.Logger.Info($"New VPN Client count :{newVpnClients?.Count} and Old VPN client count : {oldVpnClients?.Count} ");
                return;
            }
            // Only the first incoming entry is used; its name picks which stored entry becomes
            // default.
            var vpnToUpdate = newVpnClients?.FirstOrDefault();
            if (vpnToUpdate == null)
            {
                LogUtil.Logger.Info($" VPN Client to update count :{vpnToUpdate} ");
                return;
            }
            var findApp = false;
            LogUtil.Logger.Info($" Name of the default vpn :{vpnToUpdate.Name} ");
            // Select changes the stored objects themselves, and ToList forces it to run. For
            // example, old [A default, B] with incoming b marked default gives A false and B true.
            // Every non-matching entry is cleared even when no name matches.
            var vpns = oldVpnClients.Select(x =>
            {
                if (x.Name.Equals(vpnToUpdate.Name, StringComparison.OrdinalIgnoreCase))
                {
                    x.IsDefault = vpnToUpdate.IsDefault;
                    findApp = true;
                }
                else
                {
                    x.IsDefault = false;
                }

                return x;
            }).ToList();

            if (findApp)
            {
                hasUpdate = true;
                oldVpnClients = vpns;
                LogUtil.Logger.Info($"Found default vpn :{vpnToUpdate.Name} ");
            }

            // The result is written to the live Settings, not to the settings parameter.
            Settings.VpnClients = oldVpnClients;
        }

        private void LaunchVPN(AutoPromptVPNSettings settings)
        {
            LogUtil.Logger.Info($"LaunchVPN");
            try
            {
                // Auto-launch is skipped entirely for the "cn" geo and for the Baiying Vantage
                // type.
                if (Evritra.VantageService.Utilities.DeviceInformation.Device.Os.CurrentGeo.ToLowerInvariant() == "cn" || AdaptiveModesEnvironment.GetVantageType(true) == VantageType.Baiying)
                {
                    return;
                }

                if (settings == null)
                {
                    return;
                }

                // If PromptForPublicNetwork is null, Value throws; the catch below logs it and no
                // launch happens.
                var publicNetworkOnly = settings.PromptForPublicNetwork.Value;
                // The first entry flagged default is launched. OnDefaultVPNUpdated normally leaves
                // at most one flagged.
                var vpnClient = settings.VpnClients.FirstOrDefault(x => x.IsDefault.GetValueOrDefault());
                if (vpnClient == null)
                {
                    LogUtil.Logger.Debug("No Default VPN.");
                    return;
                }

                // With publicNetworkOnly set, a launch happens only on a public network. Otherwise
                // any Wi-Fi connection triggers it, and a wired connection never does.
                if (publicNetworkOnly)
                {
                    if (this._networkManager.IsPublicNetwork())
                    {
                        this._appManager.LaunchApp(vpnClient);
                        LogUtil.Logger.Debug($"Connected to public network: {this._networkManager.IsPublicNetwork()} and Default VPN is {vpnClient.Name}");
                    }
                }
                else if (this._networkManager.IsConnectedToWifi())
                {
                    this._appManager.LaunchApp(vpnClient);
                    LogUtil.Logger.Debug($"Connected to Wifi: {this._networkManager.IsConnectedToWifi()} and Default VPN is {vpnClient.Name}");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception in Launch vpn {ex.Message}");
            }
        }

        private void RefreshInstalledVPNClients()
        {
            LogUtil.Logger.Info($"RefreshInstalledVPNClients");
            List<AppInfo> appList = this._appManager.GetAllApps().ToList();
            // A new built-in Windows entry, with a fresh Guid, is made on every scan. Rank -1 is
            // how it is found again on the next scan.
            var windowVpn = new VpnClient()
            {
                Name = "Windows Built-in VPN",
                Id = Guid.NewGuid().ToString(),
                IsDefault = false,
                VPNType = Vpntype.Windows,
                Rank = -1
            };

            // get the default setting of the windows vpn
            VpnClient windowDefaultApp = Settings.VpnClients.FirstOrDefault(x => x.Rank.GetValueOrDefault() == -1);
            // The user's default choice for the built-in entry carries over to the new one.
            if (windowDefaultApp != null)
            {
                windowVpn.IsDefault = windowDefaultApp.IsDefault;
            }

            // return default win vpn if no other vpn installed
            if (!appList.Any())
            {
                // With no installed apps, every other entry is dropped and only the built-in entry
                // remains.
                Settings.VpnClients = new List<VpnClient>() { windowVpn };
                return;
            }

            var maxRank = Settings.VpnClients.Count <= 0 ? 0 : Settings.VpnClients.Max(vpn => vpn.Rank.Value);
            List<VpnClient> newList = new List<VpnClient>();

            // The list is rebuilt from installed apps, so stored entries whose app is no longer
            // installed are dropped. The old built-in entry is dropped too and replaced by
            // windowVpn.
            appList.ForEach(app =>
            {
                var vpnInSetting = Settings.VpnClients.FirstOrDefault(p => p.Name.Equals(app.Name, StringComparison.OrdinalIgnoreCase));
                if (vpnInSetting != null)
                {
                    newList.Add(vpnInSetting);
                    return;
                }

                // A new app is added only if it is in VPNPool and the user has not deleted it
                // before. It is added as PreDefined with the next rank.
                if ((Settings.DeletedVpnList.FirstOrDefault(p => p.Equals(app.Name, StringComparison.OrdinalIgnoreCase)) == null) &&
                    VPNPool.VPNPools.FirstOrDefault(v => v.Equals(app.Name, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    newList.Add(new VpnClient()
                    {
                        Icon = app.Icon,
                        Name = app.Name,
                        Id = app.Id,
                        IsDefault = false,
                        VPNType = Vpntype.PreDefined,
                        Rank = ++maxRank
                    });
                }
            });

            // The built-in entry is always included, then the list gets the same sort order as
            // AddApps.
            newList.Add(windowVpn);
            newList = newList.OrderByDescending(x => x.IsDefault).ThenByDescending(x => x.VPNType == Vpntype.PreDefined)
                .ThenByDescending(x => x.VPNType == Vpntype.Local).ThenByDescending(x => x.VPNType == Vpntype.Windows).ToList();
            Settings.VpnClients = newList;
        }

        private void OnEnableUnsafeUpdated(bool? value, ref AutoPromptVPNSettings settings, ref bool hasUpdate)
        {
            // On a change, EnableBaseSafetyManagement is notified so other parts can react to the
            // new unsafe-network setting.
            if (value != null && settings.IsEnableUnsafe != value)
            {
                hasUpdate = true;
                settings.IsEnableUnsafe = value;
                EnableBaseSafetyManagement.NotifyEnableUnsafeSettingUpdated(SmartModesFeature.AutoPromptVPN);
            }
        }
    }
}
