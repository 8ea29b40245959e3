/*
 * Answers a metrics request by asking the privacy-protection agent singleton for eight capability
 * and status values. It turns only the first of them into a single PrivacyProtectionSupport entry
 * in a JSON payload. Any exception becomes a failed response carrying the exception's HResult and
 * message.
 */
using Evritra.VantageService.Utilities.Contract;
using SmartInteractAddin.MetricsCapability;
using System;

namespace SmartInteractAddin.ContractHandlers.PrivacyProtection
{
    public class PPMetricsHandler
    {
        public static Response GetCapabilityMetrics(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                MetricsCapabilityList capabilityResp = new MetricsCapabilityList();
                int tof = 0, tp = 0, ts = 0, sg = 0, pp = 0, privacyAlert = 0, snooze = 0, screenBlur = 0;

                //get PP capability
                PrivacyProtectionAgent.GetInstance().GetFeatureCapabilityAndStatus(ref tof, ref tp, ref ts, ref sg, ref pp, ref privacyAlert, ref snooze, ref screenBlur);
                // The value is "True" only when the agent set tof to exactly 1; 0, 2 or any other
                // number gives "False".
                capabilityResp.CapabilityList.Add(new Capability() { Key = "PrivacyProtectionSupport", Value = (tof == 1).ToString() });
                return new Response()
                {
                    ErrorCode = 0,
                    ErrorDesc = "Success",
                    Payload = capabilityResp.ToJson(),
                    Type = ResponseType.Success
                };
            }
            catch (Exception ex)
            {
                // Type and Payload are not set here, so they keep whatever the Response
                // initializer gives them.
                return new Response()
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message
                };
            }
        }
    }
}
