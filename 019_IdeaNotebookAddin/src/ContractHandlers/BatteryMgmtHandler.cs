/*
 * Serves battery-management commands by calling an IBatteryManagement source and packing each
 * result as a JSON payload in a Response, with exceptions turned into error responses by
 * RequestDispatcher.HandleException. Charge mode is the one value a caller can watch.
 * GetBatteryChargeMode can hold a request open for a caller-given duration, registering a named
 * wait handle with the event monitor and sending an IN_PROGRESS update each time that handle is
 * signalled. SetBatteryChargeMode notifies the same monitor type after a change. Both start the
 * monitor thread first and stop it afterwards only when their own start call did not return 1.
 */
using System;
using System.Threading;
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using IdeaNotebookAddin.Entry;
using IdeaNotebookAddin.ToastUtils;
using ErrorCodeType = Evritra.Modern.Contracts.Keyboard.ErrorCodeType;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class BatteryMgmtHandler
    {
        /// <summary>
        /// Set when the class is initialized. SetMockBatMgmt replaces only this field, so
        /// lnvVpcEventMonitor still refers to the agent instance while a mock is in use.
        /// </summary>
        private static IBatteryManagement batteryManagement = IdeaNotebookAgent.GetInstance();
        private static ISelnotraVpcEventMonitor lnvVpcEventMonitor = IdeaNotebookAgent.GetInstance();

        public static void SetMockBatMgmt(IBatteryManagement batMgmt)
        {
            batteryManagement = batMgmt;
        }

        public static Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                CapabilityResponse response = batteryManagement.GetCapability();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetBatteryStatus(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                BatteryMgmtResponse response = batteryManagement.GetBatteryStatus();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        /// <summary>
        /// Plain pass-throughs with no try/catch and no entry in
        /// RequestDispatcher.ContractHandlerMap, so exceptions from the source reach the caller
        /// directly.
        /// </summary>
        public static bool IsVantageInstalled()
        {
            return batteryManagement.IsVantageInstalled();
        }

        public static bool IsVantageOrLeInstalled()
        {
            return batteryManagement.IsVantageOrLeInstalled();
        }

        /// <summary>
        /// Without ResponseDuration in the payload, this returns the current charge mode once. With
        /// it, the reply is held open. For example, with a progressCallback, a 30-second duration
        /// and two well-spaced mode changes give three IN_PROGRESS callbacks (one at once, one per
        /// change), then a COMPLETED response with the mode read again when the 30 seconds end.
        /// Failures in parsing or waiting still end in a plain Success reply.
        /// </summary>
        public static Response GetBatteryChargeMode(string payload, Action<Response> progressCallback = null)
        {
            Response response = new Response();
            try
            {
                // register if not registered yet
                var isRegistered = (lnvVpcEventMonitor.StartSelnotraVpcEventMonitorThread() == 1);

                // A start result of 1 leaves the monitor running after this request. Any other
                // result makes the inner finally stop it again, whichever path is taken.
                try
                {
                    var batRequest = Serialization<BatteryMgmtRequest>.FromJson(payload);

                    // sync mode
                    if (batRequest != null && batRequest.ResponseDuration != null)
                    {
                        var duration = (TimeSpan)batRequest.ResponseDuration;
                        // The handle starts signalled, so the first WaitAny returns 0 at once and
                        // the caller sees the current mode immediately. A fresh GUID name keeps
                        // concurrent requests from sharing a handle. AutoReset clears the handle
                        // on each wake, so several signals arriving before the next wait collapse
                        // into one update.
                        var eventHandleId = Guid.NewGuid();
                        using (var eventWaitHandle = new EventWaitHandle(
                            true,
                            EventResetMode.AutoReset,
                            eventHandleId.ToString()))
                        {
                            // Registered under BatteryChargingMode before any waiting starts, and
                            // unregistered in the finally below before the using block disposes
                            // the handle.
                            lnvVpcEventMonitor.RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.BatteryChargingMode,
                                eventHandleId.ToString());
                            try
                            {
                            // Cancels itself once the duration has elapsed, which signals the
                            // second wait handle and ends the loop.
                            using (var cancellationToken = new CancellationTokenSource(duration))
                            {
                                WaitHandle[] waitHandles = { eventWaitHandle, cancellationToken.Token.WaitHandle };

                                while (true)
                                {
                                    // WaitAny returns the lowest signalled index, so a pending
                                    // change is reported before the timeout is seen.
                                    int index = WaitHandle.WaitAny(waitHandles);
                                    if (index == 0)
                                    {
                                        // Exceptions from the callback or from reading the mode
                                        // are logged and swallowed, so the loop keeps waiting
                                        // until the timeout.
                                        if (progressCallback != null)
                                        {
                                            try
                                            {
                                                progressCallback(new Response
                                                {
                                                    Type = ResponseType.IN_PROGRESS,
                                                    Payload = batteryManagement.GetBatteryChargeMode().ToJson(),
                                                    ErrorCode = (int)ErrorCodeType.Success,
                                                    ErrorDesc = ErrorCodeType.Success.ToString()
                                                });
                                            }
                                            catch (Exception)
                                            {
                                                Logger.Info($"request has been canceled");
                                            }
                                        }
                                    }
                                    else if (index == 1)
                                    {
                                        break;
                                    }
                                }

                                // The final payload comes from a fresh read, not from the last
                                // value sent as progress.
                                response.Type = ResponseType.COMPLETED;
                                response.Payload = batteryManagement.GetBatteryChargeMode().ToJson();
                                response.ErrorCode = (int)ErrorCodeType.Success;
                                response.ErrorDesc = ErrorCodeType.Success.ToString();
                            }
                            }
                            finally
                            {
                            lnvVpcEventMonitor.UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.BatteryChargingMode,
                                eventHandleId.ToString());
                            }
                        }
                    }
                    // async mode
                    else
                    {
                        response.Type = ResponseType.COMPLETED;
                        response.Payload = batteryManagement.GetBatteryChargeMode().ToJson();
                        response.ErrorCode = (int)ErrorCodeType.Success;
                        response.ErrorDesc = ErrorCodeType.Success.ToString();
                    }
                }
                catch
                {
                    // Reached on any exception in parsing or in the sync path, including an
                    // unparsable payload. The caller still gets Success with a fresh read, and if
                    // that read throws as well, the outer catch reports it.
                    response.Type = ResponseType.COMPLETED;
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                    response.Payload = batteryManagement.GetBatteryChargeMode().ToJson();
                }
                finally
                {
                    if (!isRegistered)
                    {
                        lnvVpcEventMonitor.StopSelnotraVpcEventMonitorThread();
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        /// <summary>
        /// Applies the requested mode, then announces the new state twice: through a custom event
        /// and through the monitor under BatteryChargingMode, the same type GetBatteryChargeMode
        /// registers its waits under.
        /// </summary>
        public static Response SetBatteryChargeMode(string payload, Action<Response> progressCallback = null)
        {
            // Started here so NotifySelnotraEvent below has a running monitor; if this call started it,
            // it stops again in finally.
            var isRegistered = (lnvVpcEventMonitor.StartSelnotraVpcEventMonitorThread() == 1);

            try
            {
                var request = Serialization<BatteryMgmtRequest>.FromJson(payload);
                // The JSON string is built once and reused as both the event data and the reply
                // payload. If parsing or setting throws, no event, notification or session-change
                // registration happens.
                var batteryMgmtResponse = batteryManagement.SetBatteryChargeMode(request).ToJson();

                EventUtils.FireCustomEvent(EventUtils.CustomEventType.ChargeModeChangeEvent, batteryMgmtResponse);
                // Notify monitor threads.
                lnvVpcEventMonitor.NotifySelnotraEvent(SelnotraVpcEventMonitorType.BatteryChargingMode);

                AddinEntry.RegisterUndelayedSessionChangeEvents();

                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = batteryMgmtResponse,
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
            finally
            {
                // Runs after the return value is built, on success and failure alike.
                if (!isRegistered)
                {
                    lnvVpcEventMonitor.StopSelnotraVpcEventMonitorThread();
                }
            }
        }

        public static Response GetBatteryTemporaryMode(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                BatteryMgmtResponse response = batteryManagement.GetBatteryTemporaryMode();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetBatteryNightChargeMode(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                BatteryMgmtResponse response = batteryManagement.GetBatteryNightChargeMode();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response SetBatteryNightChargeMode(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                BatteryMgmtRequest request = Serialization<BatteryMgmtRequest>.FromJson(payload);
                BatteryMgmtResponse response = batteryManagement.SetBatteryNightChargeMode(request);
                // Reached only when the set above returns without throwing, so a failed change
                // leaves the never-pop flag as it was.
                NightChargeToastUtils.RegSetNeverPopNightChargeToast(true);
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = response.ToJson(),
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        /// <summary>
        /// Not reachable through the dispatcher map; it has no catch, so exceptions reach the
        /// caller.
        /// </summary>
        public static void RestoreBatteryNightChargeMode()
        {
            batteryManagement.RestoreNightChargeMode();
        }

        /// <summary>
        /// Ignores the payload and replies with a null Payload. It sets the same flag that
        /// SetBatteryNightChargeMode sets after a successful change.
        /// </summary>
        public static Response SetNeverPopNightChargeToast(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                NightChargeToastUtils.RegSetNeverPopNightChargeToast(true);
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.Success,
                    ErrorDesc = ErrorCodeType.Success.ToString(),
                    Payload = null,
                    Type = ResponseType.COMPLETED
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }
    }
}
