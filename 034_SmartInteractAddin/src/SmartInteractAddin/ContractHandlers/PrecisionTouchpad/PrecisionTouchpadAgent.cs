/*
 * Serves the precision touchpad commands. It reports whether the touchpad is supported and what
 * its registry status is, flips the touchpad by sending a keyboard shortcut, and streams status
 * changes for a bounded time. Support is fetched once over RPC when the lazily created singleton
 * is built, and every response reuses that cached flag. Status reads, the shortcut and registry
 * change notification all go through PrecisionTouchpadHelper. Each response's payload is a
 * ResponsePayload pairing the support flag with the status read at the moment the response is
 * built.
 */
using Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad;
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// Singleton agent; callers reach it only through GetInstance, because the constructor is
    /// private.
    /// </summary>
    class PrecisionTouchpadAgent
    {
        /// <summary>
        /// Set once in Initialize and never refreshed, so a support change after the first
        /// GetInstance call is not seen until the process restarts.
        /// </summary>
        private bool _support = false;

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor, and with it the
        /// support RPC, at most once, on the first GetInstance call.
        /// </summary>
        private static Lazy<PrecisionTouchpadAgent> _instance =
                new Lazy<PrecisionTouchpadAgent>(() => new PrecisionTouchpadAgent());

        private PrecisionTouchpadAgent()
        {
            Logger.Info("PrecisionTouchpadAgent");
            // The support check runs here, inside the constructor, so the first command pays for
            // the RPC round trip.
            this.Initialize();
        }

        private void Initialize()
        {
            _support = this.DoesSupportPrecisionTouchPad();
            Logger.Info("Support: " + _support);
        }

        public static PrecisionTouchpadAgent GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Reads the status fresh on every call but reuses the cached support flag; the request and
        /// progress callback are not used.
        /// </summary>
        public Response GetPrecisionTouchPad(Request request, Action<Response> reportProgress)
        {
            Response response = new Response
            {
                ErrorCode = ((int)ResponseError.Succeed),
                ErrorDesc = "Succeed",
                Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                Type = ResponseType.Finished
            };
            return response;
        }

        /// <summary>
        /// Expects a JSON payload with a Status field. A null payload skips the change and only
        /// reports the current state.
        /// </summary>
        public Response SetPrecisionTouchPad(Request request, Action<Response> reportProgress)
        {
            if (request.Payload != null)
            {
                SetRequestPayload payload = JsonConvert.DeserializeObject<SetRequestPayload>(request.Payload);
                // A single shortcut is sent when the requested and current status differ, so the
                // shortcut is used as a toggle rather than as a set-to-value; an equal status
                // sends nothing.
                if (payload.Status != PrecisionTouchpadHelper.TouchPadStatus())
                {
                    PrecisionTouchpadHelper.SendCtrlWinF24();
                }
            }

            // The status in this response is read straight after the keystroke is sent.
            Response response = new Response
            {
                ErrorCode = ((int)ResponseError.Succeed),
                ErrorDesc = "Succeed",
                Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                Type = ResponseType.Finished
            };
            return response;
        }

        /// <summary>
        /// Watches the touchpad status registry key and reports each change through reportProgress
        /// until Duration runs out. A null payload or a Duration of 0 returns the current state at
        /// once as a single Finished response.
        /// </summary>
        public Response GetPrecisionTouchPadOnSystemChange(Request request, Action<Response> reportProgress)
        {
            if (request.Payload == null)
            {
                Response response = new Response
                {
                    ErrorCode = ((int)ResponseError.Succeed),
                    ErrorDesc = "Succeed",
                    Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                    Type = ResponseType.Finished
                };
                return response;
            }

            GetSystemChangePayload payload = JsonConvert.DeserializeObject<GetSystemChangePayload>(request.Payload);
            if (payload.Duration == 0)
            {
                Response response = new Response
                {
                    ErrorCode = ((int)ResponseError.Succeed),
                    ErrorDesc = "Succeed",
                    Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                    Type = ResponseType.Finished
                };
                return response;
            }

            // The key opened here stays open across the wait loop and is closed only after it
            // ends.
            RegistryKey regKeyTouchPad = PrecisionTouchpadHelper.RegOpenTouchPadKey();
            // The token source cancels itself after Duration milliseconds; its wait handle is the
            // timeout that ends the loop.
            using (CancellationTokenSource cts = new CancellationTokenSource(payload.Duration))
            using (EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.AutoReset, System.Guid.NewGuid().ToString()))
            {
                // Order matters: WaitAny returns 0 for a registry change and 1 for the timeout,
                // and the branches below depend on those indexes.
                WaitHandle[] handles = new WaitHandle[] { ewh, cts.Token.WaitHandle };
                // Arms an asynchronous, one-shot notification that signals ewh when the key
                // changes.
                PrecisionTouchpadHelper.RegNotifyTouchPadChangeKeyValue(regKeyTouchPad, ewh);
                while (true)
                {
                    // Reports the status before every wait, so the caller gets the starting state
                    // first and then one update after each change.
                    if (reportProgress != null)
                    {
                        try
                        {
                            Response progressEvent = new Response
                            {
                                ErrorCode = ((int)ResponseError.Succeed),
                                ErrorDesc = "Succeed",
                                Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                                Type = ResponseType.InProgrerss
                            };
                            reportProgress(progressEvent);
                        }
                        catch (OperationCanceledException)
                        {
                            Logger.Debug("OperationCanceledException request has been canceled");
                            break;
                        }
                        catch (Exception)
                        {
                            Logger.Debug("Exception request has been canceled");
                            break;
                        }
                    }

                    // The event is auto-reset, so a wait that returns index 0 also clears it for
                    // the next round.
                    int index = WaitHandle.WaitAny(handles);
                    if (index == 0)
                    {
                        // The notification fires only once, so it is registered again before
                        // looping to report the new status.
                        PrecisionTouchpadHelper.RegNotifyTouchPadChangeKeyValue(regKeyTouchPad, ewh);
                        continue;
                    }
                    else if (index == 1)
                    {
                        break;
                    }
                }
            }

            // The key can be null when the status key does not exist.
            if (regKeyTouchPad != null)
            {
                regKeyTouchPad.Close();
            }

            // The final Finished response carries the status as it stands after the wait.
            Response rsp = new Response
            {
                ErrorCode = ((int)ResponseError.Succeed),
                ErrorDesc = "Succeed",
                Payload = new ResponsePayload(_support, PrecisionTouchpadHelper.TouchPadStatus()).ToJson(),
                Type = ResponseType.Finished
            };
            return rsp;
        }

        /// <summary>
        /// Returns false if the RPC throws, if the response cannot be parsed, or if it carries no
        /// payload; otherwise the answer comes from the payload's Support().
        /// </summary>
        public bool DoesSupportPrecisionTouchPad()
        {
            try
            {
                // The client is built with a fixed identifier and asks another contract,
                // "SystemManagement.WMI", for the support answer.
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request()
                {
                    Contract = "SystemManagement.WMI",
                    Command = "Get-PrecisionTouchPadSupport",
                    Payload = String.Empty
                };

                // Both callback arguments are null, so this is a plain request and reply with no
                // progress reporting.
                var resp = rpcClient.MakeRequest(request.ToJson(), null, null);
                Logger.Info(resp);
                string rspJson = Response.FromJson(resp).Payload;
                if (rspJson != null)
                {
                    ResponseSupportPayload rspPayload = Serialization<ResponseSupportPayload>.FromJson(rspJson);
                    return rspPayload.Support();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Info(e.ToString());
                return false;
            }
        }
    }
}
