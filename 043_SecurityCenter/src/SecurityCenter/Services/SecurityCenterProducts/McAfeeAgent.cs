/*
 * A lazily created singleton queries the security product by sending McAfeeTaskHandler requests
 * and parsing their XML replies into McAfeeProtectionStatus. GetMcAfeeProductStatusAsync tries the
 * phase 2 status call first. It keeps that result only if it parses and lists a vso or mpf
 * product; otherwise it falls back to the phase 1 call. Either way, the status call ends by
 * writing the fixed capability list into the shared Capabilities field. The action methods treat
 * an S_OK status as true.
 */
using McAfeeSdkApi;
using McAfeeSdkApi.McAfeeModels;
using Evritra.VantageService.Utilities;
using SecurityCenter.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SecurityCenter.Services.SecurityCenterProducts
{
    public class McAfeeAgent
    {
        /// <summary>
        /// Callers read this after a status call. It holds an empty string until the first
        /// GetMcAfeeProductStatusAsync completes.
        /// </summary>
        public string Capabilities = string.Empty;

        private McAfeeAgent() { }

        /// <summary>
        /// Lazy runs in its default thread-safe mode, so concurrent first calls to GetInstance
        /// still build only one instance.
        /// </summary>
        private static Lazy<McAfeeAgent> instance = new Lazy<McAfeeAgent>(() =>
        {
            return new McAfeeAgent();
        });

        public static McAfeeAgent GetInstance()
        {
            return instance.Value;
        }

        public async Task<McAfeeProtectionStatus> GetMcAfeeProductStatusAsync()
        {
            McAfeeProtectionStatus mcStatus = null;

            mcStatus = await GetMcAfeeStatusFromPhase2Async();
            if (mcStatus == null)
            {
                // The phase 1 result is not validated and may also be null; that null goes back to
                // the caller after Capabilities is set.
                mcStatus = await GetMcAfeeStatusFromPhase1Async();
                Capabilities = string.Empty;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Warn, "McAfee phase 2 failed, call phase 1 instead.");
            }

            // Set addtional capabilities. 
            GetAdditionalCapabilities(mcStatus);

            return mcStatus;
        }

        public async Task<bool> UnRegisterMcAfeeServiceAsync()
        {
            McAfeeResponse response = await McAfeeTaskHandler.SendMcAfeeRequest(McAfeeCallType.UnregisterMcAfeeService);
            // Only S_OK counts as success; any other status gives false without logging or a
            // metric.
            return response.Status == HRESULT.S_OK;
        }

        public async Task<bool> OpenWSSContext(string param)
        {
            McAfeeResponse response = await McAfeeTaskHandler.SendMcAfeeRequest(McAfeeCallType.OpenWssInContext, param);
            return response.Status == HRESULT.S_OK;
        }

        public async Task<bool> LaunchMcAfeeBuyAsync()
        {
            McAfeeResponse result = await McAfeeTaskHandler.SendMcAfeeRequest(McAfeeCallType.LaunchMcAfeeBuy);
            if (result.Status != HRESULT.S_OK)
            {
                // The failure metric carries the call type name, the HRESULT as text and the
                // handler's error message.
                MetricCollection.McAfeeCallFailed(McAfeeCallType.LaunchMcAfeeBuy.ToString(), result.Status.ToString(), result.ErrorMessage);
                return false;
            }

            return true;
        }

        private void GetAdditionalCapabilities(McAfeeProtectionStatus mcStatus)
        {
            // Overwrites Capabilities with a comma-separated list of two action names, whatever
            // status is passed in.
            Capabilities = "LaunchMcAfeeBuy,OpenWSSInContext";
        }

        public bool IsPhase2SupportedVersion(string version)
        {
            bool isPhase2 = false;
            // A case-sensitive prefix check comes first, then a numeric comparison of the rest.
            // "wss16.0.12" gives true, and "wss16.0.9" gives false because 9 < 12 within the third
            // component. "WSS16.0.12" gives false. A suffix that Version cannot parse, including
            // the empty one left by "wss" alone, makes the Version constructor throw.
            if (!string.IsNullOrEmpty(version) && version.StartsWith("wss"))
            {
                // Phase 2 is available if WSS version is 16.0.12 or newer
                isPhase2 = new Version(version.Substring(3, version.Length - 3)) >= new Version("16.0.12");
            }

            return isPhase2;
        }

        private async Task<McAfeeProtectionStatus> GetMcAfeeStatusFromPhase2Async()
        {
            McAfeeProtectionStatus mcAfeeStatus = null;
            McAfeeResponse response = await McAfeeTaskHandler.SendMcAfeeRequest(McAfeeCallType.GetMcAfeeProtectionStatusPhase2);

            // A non-S_OK status or an empty result skips parsing and returns null, which sends the
            // caller to phase 1.
            if (response.Status == HRESULT.S_OK && !string.IsNullOrEmpty(response.ResultString))
            {
                McAfeeProtectionStatus mStatus = DeserializeMcAfeeStr(response.ResultString);
                if (mStatus != null && IsValidPhase2Response(mStatus))
                {
                    mcAfeeStatus = mStatus;
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Warn, "GetMcAfeeStatusFromPhase2Async failed for McAfee result not included antivirus and firewall info or product id not exist.");
                }
            }

            return mcAfeeStatus;
        }

        /// <summary>
        /// Returns true once any item's ProductId equals vso or mpf, ignoring case. For example,
        /// ids "", "abc", "VSO" give true. A null status, application status or item list gives
        /// false, and so does having no match.
        /// </summary>
        private bool IsValidPhase2Response(McAfeeProtectionStatus mcAfeeStatus)
        {
            if (mcAfeeStatus?.McAfeeApplicationStatus?.Items == null)
            {
                return false;
            }

            bool result = false;

            foreach (var productDetails in mcAfeeStatus.McAfeeApplicationStatus.Items)
            {
                if (!string.IsNullOrEmpty(productDetails.ProductId))
                {
                    if (productDetails.ProductId.ToLowerInvariant().Equals("vso") || productDetails.ProductId.ToLowerInvariant().Equals("mpf"))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        private async Task<McAfeeProtectionStatus> GetMcAfeeStatusFromPhase1Async()
        {
            McAfeeProtectionStatus mcAfeeStatus = null;
            McAfeeResponse response = await McAfeeTaskHandler.SendMcAfeeRequest(McAfeeCallType.GetMcAfeeProtectionStatusPhase1);

            if (response.Status == HRESULT.S_OK && !string.IsNullOrEmpty(response.ResultString))
            {
                // Phase 1 output is accepted as soon as it parses, with no product id check.
                mcAfeeStatus = DeserializeMcAfeeStr(response.ResultString);
            }

            return mcAfeeStatus;
        }

        private McAfeeProtectionStatus DeserializeMcAfeeStr(string mcAfeeStr)
        {
            McAfeeProtectionStatus mcAfeeStatus = null;

            try
            {
                // Any parse failure, such as malformed XML or a different root element, is caught
                // and logged, so callers get null instead of an exception.
                var xmlSerializer = new XmlSerializer(typeof(McAfeeProtectionStatus));
                using (System.IO.TextReader sr = new StringReader(mcAfeeStr))
                {
                    mcAfeeStatus = (McAfeeProtectionStatus)xmlSerializer.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "DeserializeMcAfeeStr failed, error message: " + ex.Message + ".");
            }

            return mcAfeeStatus;
        }
    }
}
