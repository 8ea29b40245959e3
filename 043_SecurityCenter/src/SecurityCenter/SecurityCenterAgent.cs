using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using McAfeeSdkApi.McAfeeModels;
using SecurityCenter.Services;
using SecurityCenter.Services.SecurityCenterProducts;
using SecurityCenterContract;
using SecurityCenterContract.DataTypes;
using SecurityCenterContract.DataTypes.DoMcAfeeActions;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using SecurityCenterContract.DataTypes.LaunchApplication;

namespace SecurityCenter
{
    /// <summary>
    /// The entry of the security centre: gathers the sections a request's filter asks for, runs
    /// McAfee actions and starts the system tools. Created per request; keeps no state.
    /// </summary>
    public class SecurityCenterAgent
    {
        // Package whose removal ends this app's use of the McAfee service.
        private const string CompanionAppPfn = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        private const string LaunchMcAfeeBuyAction = "LaunchMcAfeeBuy";
        private const string OpenWssInContextAction = "OpenWSSInContext";

        /// <summary>
        /// Each filter bit fills its own section; sections whose bit is clear stay null. VPN and
        /// password manager have no source here and stay null.
        /// </summary>
        public async Task<SecurityInformationResponse> GetSecurityCenterInformationAsync(SecurityInformationRequest request)
        {
            ushort filter = request.Filter;
            SecurityInformationResponse response = new SecurityInformationResponse();

            if ((filter & SecurityInformationFilter.Snapshot) != 0)
            {
                response.SecuritySnapshot = new SnapshotAgent().GetSnapshot();
            }
            if ((filter & SecurityInformationFilter.AntiVirusAndFirewall) != 0)
            {
                response.WindowsSecurityCenterInfo = await GetWindowsSecurityCenterInfoAsync();
            }
            if ((filter & SecurityInformationFilter.Ioc) != 0)
            {
                response.Ioc = new IocAgent().GetIocInformation();
            }
            if ((filter & SecurityInformationFilter.WindowsActivation) != 0)
            {
                response.WindowsActivation = new WindowsActivationAgent().GetWindowsActivation();
            }
            if ((filter & SecurityInformationFilter.BitLocker) != 0)
            {
                response.BitLocker = new BitLockerControlAgent().GetBitLockerStatus();
            }

            return response;
        }

        public async Task<DoMcAfeeActionsResponse> DoMcAfeeActionsAsync(DoMcAfeeActionsRequest request)
        {
            bool result;
            switch (request.ActionName)
            {
                case LaunchMcAfeeBuyAction:
                    result = await McAfeeAgent.GetInstance().LaunchMcAfeeBuyAsync();
                    break;
                case OpenWssInContextAction:
                    result = await McAfeeAgent.GetInstance().OpenWSSContext(request.ActionParam);
                    break;
                default:
                    return new DoMcAfeeActionsResponse { Result = false, Message = $"Unsupported McAfee action: {request.ActionName}" };
            }

            return new DoMcAfeeActionsResponse { Result = result, Message = result ? "Succeed" : $"{request.ActionName} failed" };
        }

        public LaunchApplicationResponse LaunchUACControl()
        {
            return LaunchApplication(ApplicationToLaunch.UACControl);
        }

        public LaunchApplicationResponse LaunchBitLocker()
        {
            return LaunchApplication(ApplicationToLaunch.BitLockerControl);
        }

        /// <summary>
        /// When the companion app is removed, its registration with the McAfee service is dropped.
        /// </summary>
        public async Task ReactToUnInstallEventAsync(string appxPfn)
        {
            if (string.Equals(appxPfn, CompanionAppPfn, StringComparison.OrdinalIgnoreCase))
            {
                bool unregistered = await McAfeeAgent.GetInstance().UnRegisterMcAfeeServiceAsync();
                Logger.Log(Logger.Level.Info, $"ReactToUnInstallEventAsync: McAfee service unregistered: {unregistered}");
            }
        }

        private static LaunchApplicationResponse LaunchApplication(ApplicationToLaunch app)
        {
            LaunchApplicationAgent agent = new LaunchApplicationAgent();
            if (agent.LaunchSupportedApp(app))
            {
                return new LaunchApplicationResponse { Status = LaunchAppStatus.Success };
            }
            return new LaunchApplicationResponse { Status = LaunchAppStatus.Failed, ErrorMessage = agent.GetLaunchErrorMessage() };
        }

        /// <summary>
        /// Status is WSCFAILED when Security Center cannot be read, MCAFEEFAILED when a McAfee
        /// product is registered but its own status cannot be had, else SUCCESS.
        /// </summary>
        private async Task<WindowsSecurityCenterInfo> GetWindowsSecurityCenterInfoAsync()
        {
            WindowsSecurityCenterInfo info = new WindowsSecurityCenterInfo();
            try
            {
                WscProductModel products = new WscAgent().GetWscProducts();
                info.AntiVirusArray = products.AntiVirus.Select(p => new AntiVirus { Type = GetType(p), ProductName = p.ProductName, ProductStatus = ToProtectStatus(p.ProductState) }).ToArray();
                info.FirewallArray = products.Firewall.Select(p => new Firewall { Type = GetType(p), ProductName = p.ProductName, ProductStatus = ToProtectStatus(p.ProductState) }).ToArray();
                info.AntiVirus = info.AntiVirusArray.FirstOrDefault(p => p.ProductStatus == ProtectStatus.On) ?? info.AntiVirusArray.FirstOrDefault();
                info.Firewall = info.FirewallArray.FirstOrDefault(p => p.ProductStatus == ProtectStatus.On) ?? info.FirewallArray.FirstOrDefault();

                McAfeeUtilities mcAfeeUtilities = new McAfeeUtilities(null);
                info.McAfeeInstalled = products.AntiVirus.Cast<WscProductInfo>().Concat(products.Firewall).Any(mcAfeeUtilities.IsMcAfeeProduct);
                info.Status = WscResultStatus.SUCCESS.ToString();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetWindowsSecurityCenterInfoAsync failed to read Security Center: " + e.Message);
                info.Status = WscResultStatus.WSCFAILED.ToString();
                info.ErrorMessage = e.Message;
                return info;
            }

            if (info.McAfeeInstalled)
            {
                try
                {
                    McAfeeAgent mcAfeeAgent = McAfeeAgent.GetInstance();
                    McAfeeProtectionStatus mcStatus = await mcAfeeAgent.GetMcAfeeProductStatusAsync();
                    if (mcStatus == null)
                    {
                        info.Status = WscResultStatus.MCAFEEFAILED.ToString();
                        info.ErrorMessage = "McAfee status not available";
                    }
                    else
                    {
                        info.McAfeeStatus = ToMcAfeeStatus(mcStatus, mcAfeeAgent.Capabilities);
                        McAfeeSubscriptionStatus subscription = info.McAfeeStatus.SubscriptionStatus;
                        if (subscription?.ExpiryDetails != null && subscription.RegistrationDetails != null)
                        {
                            new McAfeeSubscriptionData().UpdateSavedSubscriptionStatus(subscription);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.Level.Error, "GetWindowsSecurityCenterInfoAsync failed to read McAfee status: " + e.Message);
                    info.Status = WscResultStatus.MCAFEEFAILED.ToString();
                    info.ErrorMessage = e.Message;
                }
            }

            return info;
        }

        private static AntiVirusType GetType(WscProductInfo product)
        {
            string name = product.ProductName ?? string.Empty;
            return name.Contains("Defender") || name.StartsWith("Windows ") ? AntiVirusType.WindowsDefender : AntiVirusType.Other;
        }

        private static ProtectStatus ToProtectStatus(WSC_SECURITY_PRODUCT_STATE state)
        {
            switch (state)
            {
                case WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_ON:
                    return ProtectStatus.On;
                case WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_OFF:
                    return ProtectStatus.Off;
                case WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_SNOOZED:
                    return ProtectStatus.Snoozed;
                case WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_EXPIRED:
                    return ProtectStatus.Expired;
                default:
                    return ProtectStatus.NA;
            }
        }

        /// <summary>
        /// Antivirus (vso) and firewall (mpf) entries make up the main list; every entry is also in
        /// the full list. Flags of value 1 read as true.
        /// </summary>
        private static McAfeeStatus ToMcAfeeStatus(McAfeeProtectionStatus mcStatus, string capabilities)
        {
            List<MProductDetails> items = mcStatus.McAfeeApplicationStatus?.Items ?? new List<MProductDetails>();
            MSubscriptionStatus subscription = mcStatus.McAfeeSubscriptionStatus;
            WSSInstallDetails install = mcStatus.PromotionStatistics?.WssInstallDetails;

            return new McAfeeStatus
            {
                ApplicationStatus = items.Where(i => string.Equals(i.ProductId, "vso", StringComparison.OrdinalIgnoreCase) || string.Equals(i.ProductId, "mpf", StringComparison.OrdinalIgnoreCase)).Select(ToProductDetails).ToArray(),
                ApplicationStatusAll = items.Select(ToProductDetails).ToArray(),
                SubscriptionStatus = subscription == null ? null : new McAfeeSubscriptionStatus
                {
                    PackageDetails = subscription.PackageDetails == null ? null : new PackageDetails { ProductSuiteName = subscription.PackageDetails.LocalizedProductSuiteName ?? subscription.PackageDetails.ProductSuiteName },
                    RegistrationDetails = subscription.RegistrationDetails == null ? null : new RegistrationDetails { IsRegistrationComplete = subscription.RegistrationDetails.RegistrationCompleteStatus == 1 },
                    ExpiryDetails = subscription.ExpiryDetails == null ? null : new ExpiryDetails
                    {
                        IsTrial = subscription.ExpiryDetails.Trial == 1,
                        IsExpired = subscription.ExpiryDetails.Expired == 1,
                        ExtendedExpired = subscription.ExpiryDetails.ExtendedExpired,
                        DaysSinceExpiry = subscription.ExpiryDetails.DaysSinceExpiry,
                        DaysLeft = subscription.ExpiryDetails.DaysLeft
                    }
                },
                PromotionStatistic = mcStatus.PromotionStatistics == null ? null : new McAfeePromotionStatistic
                {
                    InstallDetails = install == null ? null : new InstallDetails { InstallDate = install.InstallDate, LatestCachedDate = install.LatestCachedDate, LiveData = install.LiveData, SVCRunning = install.SVCRunning },
                    StatisticDetails = mcStatus.PromotionStatistics.Items.Select(ToProductDetails).ToArray()
                },
                AdditionalCapabilities = capabilities
            };
        }

        private static McAfeeProductDetails ToProductDetails(MProductDetails item)
        {
            return new McAfeeProductDetails
            {
                ProductName = string.IsNullOrEmpty(item.LocalizedProductName) ? item.ProductName : item.LocalizedProductName,
                ProtectionStatus = Enum.IsDefined(typeof(ProtectStatus), item.ProductStatus) ? (ProtectStatus)item.ProductStatus : ProtectStatus.NA,
                ProductId = item.ProductId,
                PromotionStatisticId = item.PromotionStatisticId,
                PromotionStatisticName = item.PromotionStatisticName,
                PromotionStatisticValue = item.PromotionStatisticValue
            };
        }
    }
}
