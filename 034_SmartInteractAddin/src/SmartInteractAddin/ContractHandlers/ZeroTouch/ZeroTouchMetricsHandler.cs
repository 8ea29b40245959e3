/*
 * Answers a capability-metrics request with one entry, SupportCVDSPZeroTouch, taken from the
 * ZeroTouchAgent singleton.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using SmartInteractAddin.MetricsCapability;

namespace SmartInteractAddin.ContractHandlers.ZeroTouch
{
    public class ZeroTouchMetricsHandler
    {
        public static Response GetCapabilityMetrics(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                MetricsCapabilityList list = new MetricsCapabilityList();
                // On first use, GetInstance creates the agent and its driver connection; it also
                // marks the agent initialised.
                ZeroTouchAgent agent = ZeroTouchAgent.GetInstance();
                bool supportCVDSPZeroTouch = agent.IsCVDSPZeroTouchSupport();
                // bool.ToString yields "True" or "False" with a capital letter, not lowercase JSON
                // literals.
                list.CapabilityList.Add(new Capability() { Key = "SupportCVDSPZeroTouch", Value = supportCVDSPZeroTouch.ToString() });
                return new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = "Success",
                    Payload = list.ToJson(),
                    Type = ResponseType.Normal
                };
            }
            catch (Exception e)
            {
                // Any exception becomes a response carrying its HResult and message, with no
                // payload.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
            }
        }
    }
}
