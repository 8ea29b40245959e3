/*
 * Reports widget support as a JSON CapabilityResponse with more detail than the boolean capability
 * command. Handle combines the add-in assembly version, a UI resource check for the requested
 * entry, a support mode from three driver and server checks, and the AMO flag. IsUIResourceOK
 * reads the entry name from an optional CapabilityParameter payload. It then asks
 * WidgetHostUiHelper whether resources for that entry are available.
 */
using System;
using System.Reflection;
using QuabeTec.Model;
using QuabeTec.PayloadTypes;
using QuabeTec.Util;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using WidgetShared.Utilities;

namespace QuabeTec.ContractHandlers
{
    public class GetBatteryWidgetCapabilityExCommand
    {
        /// <summary>
        ///     Handle GetBatteryWidgetCapabilityEx command
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] GetBatteryWidgetCapabilityEx Command Handle begin.");

            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            try
            {
                var isUiResOk = IsUIResourceOK(payload);

                var capabilityInfo = new CapabilityResponse
                {
                    AddinVersion = Assembly.GetAssembly(typeof(GetBatteryWidgetCapabilityExCommand))?.GetName()?.Version?
                        .ToString(),
                    IsAvailable = isUiResOk,
                    SupportMode = (CapabilityCheck.IsEMDriverOK() && CapabilityCheck.IsITSDriverVersionOK() &&
                                   CapabilityCheck.IsITSServerOK())
                        ? 0
                        : 1,
                    IsAMO = AmoAgent.GetInstance().IsAmo
                };
                resp.Payload = capabilityInfo.ToJson();

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
                Logger.Info("[Handle] GetBatteryWidgetCapabilityEx Command Handle Success.");
            }
            catch (Exception e)
            {
                var errResp = new ExceptionResponse
                {
                    Message = e.Message
                };
                resp.Payload = errResp.ToJson();
                resp.ErrorCode = -1;
                resp.ErrorDesc = "Failed";
                Logger.Error("[Handle] GetBatteryWidgetCapabilityEx Command failed error: " + e.Message);
            }

            return resp;
        }

        /// <summary>
        /// A null or empty payload checks the default entry "containerwidget". A payload that fails
        /// to parse returns false instead of throwing. If parsing yields null, entry becomes null
        /// rather than falling back to the default.
        /// </summary>
        public static bool IsUIResourceOK(string payload)
        {
            var entry = "containerwidget";
            if (string.IsNullOrEmpty(payload))
            {
                return
                    WidgetHostUiHelper.GetInstance().IsUiResourceOk(entry);
            }

            try
            {
                var param = Evritra.VantageService.Utilities.SerializeUtil.Serialization<CapabilityParameter>
                    .FromJson(payload);
                entry = param?.Entry;
            }
            catch (Exception e)
            {
                Logger.Error("Exception while parsing CapabilityParameter, payload: " + payload + ". ErrMsg: " +
                             e.Message);

                return false;
            }

            return WidgetHostUiHelper.GetInstance().IsUiResourceOk(entry);
        }
    }
}
