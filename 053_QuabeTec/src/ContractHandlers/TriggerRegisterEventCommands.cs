/*
 * Provides two guarded entry points that register or unregister every event RegisterEventHelper
 * handles. Each accepts a JSON TriggerRegisterSpecificEventParameter and acts only when its Key
 * equals AddinConstant.TriggerRegisterSpecificEventkey. A different key returns ErrorCode -1 with
 * the plain text "Illegal call" as Payload. The two methods share the same validation and response
 * shape and differ only in the helper call they make.
 */
using System;
using QuabeTec.PayloadTypes;
using QuabeTec.Util;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using WidgetShared;
using WidgetShared.Model;

namespace QuabeTec.ContractHandlers
{
    internal class TriggerRegisterEventCommands
    {
        public static Response TriggerRegister(string payload, Action<Response> progressCallback = null)
        {
            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            // This default parameter is used when the payload is null or empty, so the key
            // comparison runs without deserializing anything.
            var triggerRegisterSpecificEventParameter = new TriggerRegisterSpecificEventParameter {Key = string.Empty};
            try
            {
                if (!string.IsNullOrEmpty(payload))
                {
                    triggerRegisterSpecificEventParameter =
                        Evritra.VantageService.Utilities.SerializeUtil.Serialization<TriggerRegisterSpecificEventParameter>
                            .FromJson(payload);
                }

                // The key is checked before any registration, so a rejected call changes no event
                // subscriptions. If deserialization returns null, the .Key access throws, and the
                // catch block turns that into an error response with the message in Payload.
                if (!AddinConstant.TriggerRegisterSpecificEventkey.Equals(triggerRegisterSpecificEventParameter.Key))
                {
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Failed";
                    resp.Payload = "Illegal call";
                    return resp;
                }

                RegisterEventHelper.RegisterAllWantedEvent();

                Logger.Info("[Handle] Trigger Register event Command Handle success.");

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
            }
            catch (Exception e)
            {
                var errResp = new ExceptionResponse
                {
                    Message = e.Message
                };
                // Unlike the key-mismatch branch, Payload here is JSON built from
                // ExceptionResponse.
                resp.Payload = errResp.ToJson();
                resp.ErrorCode = -1;
                resp.ErrorDesc = "Failed";
                Logger.Error("[Handle] Trigger Register event Command Handle failed error: " + e.Message);
            }

            return resp;
        }

        /// <summary>
        /// Mirrors TriggerRegister, with the same payload parsing and key check, but calls
        /// UnregisterAllWantedEvent instead.
        /// </summary>
        public static Response TriggerUnregister(string payload, Action<Response> progressCallback = null)
        {
            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            var triggerRegisterSpecificEventParameter = new TriggerRegisterSpecificEventParameter {Key = string.Empty};
            try
            {
                if (!string.IsNullOrEmpty(payload))
                {
                    triggerRegisterSpecificEventParameter =
                        Evritra.VantageService.Utilities.SerializeUtil.Serialization<TriggerRegisterSpecificEventParameter>
                            .FromJson(payload);
                }

                // This is the same check as in TriggerRegister. A key mismatch returns before
                // unregistering, so existing event registrations stay in place.
                if (!AddinConstant.TriggerRegisterSpecificEventkey.Equals(triggerRegisterSpecificEventParameter.Key))
                {
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Failed";
                    resp.Payload = "Illegal call";
                    return resp;
                }

                RegisterEventHelper.UnregisterAllWantedEvent();

                Logger.Info("[Handle] Trigger UnRegister event Command Handle success.");

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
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
                Logger.Error("[Handle] Trigger UnRegister event Command Handle failed error: " + e.Message);
            }

            return resp;
        }
    }
}
