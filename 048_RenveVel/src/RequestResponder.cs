/*
 * Answers requests from the host for the Wi-Fi security plugin and the security center, turning
 * each into a Response with a JSON payload. One shared instance forwards work to the
 * WiFiSecurityAgent singleton or to a new SecurityCenterAgent per call, and passes system events
 * straight to the Wi-Fi agent. Get-State, Get-WiFiAssessment and Get-WiFiHistory share one
 * pattern: for a positive ResponseDuration, capped at 60 seconds, they push current data through
 * progressCallback, push fresh data on each agent change event, and block until cancelled, timed
 * out or signalled. Each then ends with one more fresh query returned as the final response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Threading;
using Newtonsoft.Json;
using System.IO.Compression;
using RenveVel.PayloadTypes;
using System.Diagnostics;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using SecurityCenterContract.DataTypes.DoMcAfeeActions;
using System.Management;
using System.Collections.Concurrent;

namespace RenveVel
{
    public class RequestResponder
    {
        #region Singletion
        /// <summary>
        /// Resolved on each access, so this class keeps no agent reference of its own and talks to
        /// whatever WiFiSecurityAgent.Instance returns.
        /// </summary>
        private WiFiSecurityAgent WiFiSecurityAgent { get { return WiFiSecurityAgent.Instance; } }
        /// <summary>
        /// Overwritten by every Get-WiFiAssessment refresh; because the responder is a singleton,
        /// concurrent assessment requests share and replace this one list.
        /// </summary>
        private List<NetworkAssessment> _cachedNetworkAssessmentList = new List<NetworkAssessment>();

        /// <summary>
        /// Private so the only instance comes from Instance.
        /// </summary>
        private RequestResponder() { }


        /// <summary>
        /// Guards creation of the single instance in Instance.
        /// </summary>
        private static object gLockObj = new object();
        private static RequestResponder gRequestResponder = null;




        /// <summary>
        /// Get the instance of RequestResponder
        /// </summary>
        public static RequestResponder Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock stops two threads that both saw null from creating two
                // instances.
                if (gRequestResponder == null)
                {
                    lock (gLockObj)
                    {
                        if (gRequestResponder == null)
                        {
                            gRequestResponder = new RequestResponder();
                        }
                    }
                }
                return gRequestResponder;
            }
        }
        #endregion //Singletion


        #region RequestResponder

        //Get-State
        public async Task<Response> GetStateAsync(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("GetStateAsync");

            WiFiSecurityGetStateRequest stateRequest = null;
            // A payload that fails to parse, for any exception, falls back to a
            // default-constructed request instead of failing the call; its ResponseDuration then
            // decides whether the waiting branch runs.
            try
            {
                stateRequest = WiFiSecurityGetStateRequest.FromJson(request.Payload);
            }
            catch (Exception)
            {
                stateRequest = new WiFiSecurityGetStateRequest();
            }


            /* Case1: If the requested duration isn't empty, then register a state change events(if any).
                      It's a synchronous call. Before the response duration times out or state changes event is updated,
                      Vantage will be waiting the response.
            */
            if (stateRequest.ResponseDuration > TimeSpan.FromSeconds(0))
            {
                // Durations above 60 seconds are cut to 60, e.g. a request for 90 seconds waits at
                // most 60; durations of zero or less skip the waiting branch and return at once.
                if (stateRequest.ResponseDuration > TimeSpan.FromSeconds(60))
                {
                    //In case that Client require a too longer duration, which may get vantage stucked for a very long time, we'll limit it to 60s here for stability reason
                    LogUtil.Logger.Info($"Client require Get-State response duration {stateRequest.ResponseDuration}, re-changed to 60s instead for stability reason");
                    stateRequest.ResponseDuration = TimeSpan.FromSeconds(60);
                }

                // The token source cancels itself after the duration and its token's WaitHandle is
                // then signalled, which serves as the timeout for WaitAny; both objects are
                // disposed when the block ends, after the handler is unsubscribed.
                using (var cts = new CancellationTokenSource(stateRequest.ResponseDuration))
                using (var ewh = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    // WaitAny returns when the host's cancel handle, the local event or the
                    // timeout handle is signalled, whichever comes first.
                    var cancelEvnets = new WaitHandle[] { request.CancelEventHandle, ewh, cts.Token.WaitHandle };
                    var dtNow = DateTime.Now;

                    // Queries the agent for the current state of the request's AppPfn and pushes
                    // it through progressCallback as an ASYNC_FINISHED response; it runs once
                    // before waiting and again on each state change.
                    Func<Task<bool>> action = async () => //Function-1
                    {
                        var result = new WiFiSecurityStateResponse() { State = await WiFiSecurityAgent.GetWiFiSecurityStateAsync(stateRequest.AppPfn) };

                        var passedTime = DateTime.Now - dtNow;
                        var remainingMinutes = Math.Ceiling((stateRequest.ResponseDuration - passedTime).TotalMinutes);
                        var response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = result.ToJson(), Type = ResponseType.ASYNC_FINISHED };
                        progressCallback?.Invoke(response);


                        return true;
                    };

                    // Runs on each state change event; a false result would set the local event
                    // and end the wait, and any exception is swallowed so a failed refresh does
                    // not escape the event raiser.
                    EventHandler<WiFiSecurityStateEventArgs> handler = async (sender, e) =>
                    {
                        try
                        {
                            if (!(await action()))
                            {
                                ewh.Set();
                            }
                        }
                        catch
                        {

                        }
                    };

                    // Subscription happens only after the first push; if that first action throws,
                    // the exception leaves the method before any handler is attached.
                    if (await action())
                    {
                        WiFiSecurityAgent.WiFiSecurityStateChanged += handler;
                        try
                        {
                            // Blocks the calling thread, not just the async flow, for up to the
                            // capped duration.
                            WaitHandle.WaitAny(cancelEvnets);
                            LogUtil.Logger.Info("Stop waiting state change events!");
                        }
                        finally
                        {
                            // Unsubscribing in finally keeps the handler from firing after ewh and
                            // cts are disposed.
                            WiFiSecurityAgent.WiFiSecurityStateChanged -= handler;
                        }
                    }
                }
            }

            //case 2: unregister state chagne events request recevied for AsyncMode request, return the latest state
            var responseEx = new WiFiSecurityStateResponse() { State = await WiFiSecurityAgent.GetWiFiSecurityStateAsync(stateRequest.AppPfn) };
            // The final response carries a state queried after the wait ends, not the last one
            // pushed through the callback.
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = responseEx.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        public void UnloadPlugin()
        {
            // Unloading is left to the agent; the cached assessment list here is not cleared.
            WiFiSecurityAgent.UnloadPlugin();
        }

        //Custom-Event: support custom event sent from backend process.
        public void HandleNotificationEvent(String eventArgs)
        {
            // Null or empty arguments are ignored; otherwise the text is logged and parsed as a
            // NotificationAction, and only a non-null result reaches the agent.
            if (!string.IsNullOrEmpty(eventArgs))
            {
                LogUtil.Logger.Info("Received custom event, eventArgs:" + eventArgs);
                var output = NotificationAction.FromJson(eventArgs);
                if (output != null)
                {
                    WiFiSecurityAgent.HandleNotificationEvent(output);
                }
            }
        }

        //Set-State
        public async Task<Response> SetStateAsync(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("SetStateAsync");
            // Parsed without a fallback, so any exception from parsing propagates to the caller,
            // unlike Get-State.
            var stateRequest = WiFiSecuritySetStateRequest.FromJson(request.Payload);
            var state = stateRequest.State;

            // The response carries the state the agent returns after applying the change, not the
            // requested state.
            var result = new WiFiSecurityStateResponse() { State = await WiFiSecurityAgent.SetWiFiSecurityStateAsync(state, stateRequest.AppPfn) };

            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = result.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        //Get-WiFiAssessment: get WiFi Safe risk/vulnerabilities assessment
        public async Task<Response> GetWiFiAssessmentAsync(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("GetWiFiAssessmentAsync");

            WiFiSecurityAssessmentRequest wiFiSecurityAssessmentRequest = null;
            // An empty payload is treated as a request to wait the full 60 seconds, whereas
            // Get-State falls back to a default-constructed request.
            if (string.IsNullOrEmpty(request.Payload))
            {
                wiFiSecurityAssessmentRequest = new WiFiSecurityAssessmentRequest() { ResponseDuration = TimeSpan.FromSeconds(60) };
            }
            else
            {
                wiFiSecurityAssessmentRequest = WiFiSecurityAssessmentRequest.FromJson(request.Payload);
            }

            /* Case1: If the requested duration isn't empty, then register assessment change events if any.
                      It's a synchronous call. Before the response duration times out or events is updated,
                      Vantage will be waiting the response.
            */
            if (wiFiSecurityAssessmentRequest.ResponseDuration > TimeSpan.FromSeconds(0))
            {
                // Same 60-second cap as Get-State: e.g. 120 seconds becomes 60.
                if (wiFiSecurityAssessmentRequest.ResponseDuration > TimeSpan.FromSeconds(60))
                {
                    //In case that Client require a too longer duration, which may get vantage stucked for a very long time, we'll limit it to 60s here for stability reason
                    LogUtil.Logger.Info($"Client require GetWiFiAssessmentAsync response duration {wiFiSecurityAssessmentRequest.ResponseDuration}, re-changed to 60s instead for stability reason");
                    wiFiSecurityAssessmentRequest.ResponseDuration = TimeSpan.FromSeconds(60);
                }

                using (var cts = new CancellationTokenSource(wiFiSecurityAssessmentRequest.ResponseDuration))
                using (var ewh = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    var cancelEvnets = new WaitHandle[] { request.CancelEventHandle, ewh, cts.Token.WaitHandle };
                    var dtNow = DateTime.Now;

                    // Stores the fresh list in the shared cache field before sending it, so the
                    // field holds the list from the most recent refresh.
                    Func<Task<bool>> action = async () => //Function-1
                    {
                        //NetworkAssessment Report
                        _cachedNetworkAssessmentList = await WiFiSecurityAgent.GetNetworkAssessmentListAsync();
                        var result = new WiFiSecurityAssessmentResponse() { NetworkAssessmentList = _cachedNetworkAssessmentList };

                        var passedTime = DateTime.Now - dtNow;
                        var remainingMinutes = Math.Ceiling((wiFiSecurityAssessmentRequest.ResponseDuration - passedTime).TotalMinutes);
                        var response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = result.ToJson(), Type = ResponseType.ASYNC_FINISHED };

                        progressCallback.Invoke(response);
                        return true;
                    };

                    // One handler serves both assessment changes and scan completion, so each such
                    // event triggers a full re-query and push.
                    EventHandler handler = async (sender, e) =>
                    {
                        try
                        {
                            if (!(await action()))
                            {
                                ewh.Set();
                            }
                        }
                        catch
                        {

                        }
                    };

                    // On disconnect, pushes a response with an empty assessment list without
                    // querying the agent; the cache field is left as it was.
                    EventHandler disConnectedHandler = async (sender, e) => //Provide an empty assessment list for the client app
                    {
                        try
                        {
                            var intialRet = new WiFiSecurityAssessmentResponse() { NetworkAssessmentList = new List<NetworkAssessment>() };
                            var res = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = intialRet.ToJson(), Type = ResponseType.ASYNC_FINISHED };
                            progressCallback.Invoke(res);
                        }
                        catch
                        {

                        }
                    };

                    // The three subscriptions are made only after the first push, and all three
                    // are removed together in finally.
                    if (await action())
                    {
                        WiFiSecurityAgent.WiFiAssessmentChanged += handler;
                        WiFiSecurityAgent.WlanScanningCompleted += handler;
                        WiFiSecurityAgent.WlanDisConnected += disConnectedHandler;

                        try
                        {
                            WaitHandle.WaitAny(cancelEvnets);
                            LogUtil.Logger.Info("Stop waiting assessment change events!");
                        }
                        finally
                        {
                            WiFiSecurityAgent.WiFiAssessmentChanged -= handler;
                            WiFiSecurityAgent.WlanScanningCompleted -= handler;
                            WiFiSecurityAgent.WlanDisConnected -= disConnectedHandler;
                        }
                    }
                }
            }

            //case 2: unregister assessment chagne events request recevied for AsyncMode request
            var assessment = await WiFiSecurityAgent.GetNetworkAssessmentListAsync();
            // The final response comes from a fresh query after the wait; this query does not
            // update the cache field.
            var responseEx = new WiFiSecurityAssessmentResponse() { NetworkAssessmentList = assessment };
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = responseEx.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }


        //Get-WiFiHistory: get WiFi Safe status change history
        public async Task<Response> GetWiFiHistoryAsync(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("GetWiFiHistoryAsync");
            // No fallback on parse errors and no default for an empty payload; HistoryFilter is
            // passed unchanged to every history query below.
            var wiFiSecurityHistoryRequest = WiFiSecurityHistoryRequest.FromJson(request.Payload);

            /* Case1: If the requested duration isn't empty, then register a state change events(if any).
                      It's a synchronous call. Before the response duration times out or state changes event is updated,
                      Vantage will be waiting the response.
            */
            if (wiFiSecurityHistoryRequest.ResponseDuration > TimeSpan.FromSeconds(0))
            {
                // Capped at 60 seconds like the other getters.
                if (wiFiSecurityHistoryRequest.ResponseDuration > TimeSpan.FromSeconds(60))
                {
                    //In case that Client require a too longer duration, which may get vantage stucked for a very long time, we'll limit it to 60s here for stability reason
                    LogUtil.Logger.Info($"Client require Get-WiFiHistory response duration {wiFiSecurityHistoryRequest.ResponseDuration}, re-changed to 60s instead for stability reason");
                    wiFiSecurityHistoryRequest.ResponseDuration = TimeSpan.FromSeconds(60);
                }

                using (var cts = new CancellationTokenSource(wiFiSecurityHistoryRequest.ResponseDuration))
                using (var ewh = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    var cancelEvnets = new WaitHandle[] { request.CancelEventHandle, ewh, cts.Token.WaitHandle };
                    var dtNow = DateTime.Now;

                    // Each run queries history with the same filter and pushes the result as one
                    // response.
                    Func<Task<bool>> action = async () => //Function-1
                    {
                        var result = new WiFiSecurityHistoryResponse() { NetworkHistoryList = await WiFiSecurityAgent.GetNetworkHistoryListAsync(wiFiSecurityHistoryRequest.HistoryFilter) };

                        var passedTime = DateTime.Now - dtNow;
                        var remainingMinutes = Math.Ceiling((wiFiSecurityHistoryRequest.ResponseDuration - passedTime).TotalMinutes);
                        var response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = result.ToJson(), Type = ResponseType.ASYNC_FINISHED };

                        progressCallback.Invoke(response);
                        return true;
                    };

                    // Only WiFiHistoryChanged is subscribed; a false result from action would set
                    // ewh and end the wait early.
                    EventHandler handler = async (sender, e) =>
                    {
                        try
                        {
                            if (!(await action()))
                            {
                                ewh.Set();
                            }
                        }
                        catch
                        {

                        }
                    };

                    if (await action())
                    {
                        WiFiSecurityAgent.WiFiHistoryChanged += handler;
                        try
                        {
                            WaitHandle.WaitAny(cancelEvnets);
                            LogUtil.Logger.Info("Stop waiting history change events!");
                        }
                        finally
                        {
                            WiFiSecurityAgent.WiFiHistoryChanged -= handler;
                        }
                    }
                }
            }

            //case 2: unregister history chagne events request recevied for AsyncMode request
            var history = await WiFiSecurityAgent.GetNetworkHistoryListAsync(wiFiSecurityHistoryRequest.HistoryFilter);
            // Final history is queried again after the wait with the same filter.
            var responseEx = new WiFiSecurityHistoryResponse() { NetworkHistoryList = history };
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = responseEx.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        public Response OpenPrivacyLocationSetting(Request request, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("OpenPrivacyLocationSetting");

            // ms-settings:privacy-location is a URI, not an executable, so UseShellExecute must be
            // true for Windows to hand it to the Settings app instead of trying to run it as a
            // file.
            ProcessStartInfo lunchSettingsStandard = new ProcessStartInfo(@"ms-settings:privacy-location")
            {
                UseShellExecute = true
            };
            Process.Start(lunchSettingsStandard);

            // Success is reported as soon as Process.Start returns, with an empty payload; any
            // exception from Process.Start propagates.
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = string.Empty, Type = ResponseType.ASYNC_FINISHED };
        }

        public async Task<Response> GetSecurityInformationAsync(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("GetSecurityInformationAsync");
            // Takes the raw payload string rather than a Request and passes the parsed request
            // through unchanged.
            SecurityInformationRequest securityInformationRequest = SecurityInformationRequest.FromJson(payload);

            SecurityInformationResponse securityInformationResponse = null;

            // Each call builds its own SecurityCenterAgent; no agent is kept between calls.
            var agent = new SecurityCenter.SecurityCenterAgent();
            securityInformationResponse = await agent.GetSecurityCenterInformationAsync(securityInformationRequest);

            // A null result becomes an InvalidOperationException, so a success Response is only
            // built from a non-null result.
            if (securityInformationResponse == null)
            {
                var ex = new InvalidOperationException("RequestResponder: Null response for GetSecurityCenterInformationAsync");
                throw ex;
            }

            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = securityInformationResponse.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        public async Task<Response> DoMcAfeeActionsAsync(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("DoMcAfeeActionsAsync");
            DoMcAfeeActionsRequest doMcAfeeActionsRequest = DoMcAfeeActionsRequest.FromJson(payload);

            SecurityCenterContract.DataTypes.DoMcAfeeActions.DoMcAfeeActionsResponse doMcAfeeActionsResponse = null;

            // Same shape as GetSecurityInformationAsync: parse, delegate to a fresh agent, and
            // throw on a null result.
            var agent = new SecurityCenter.SecurityCenterAgent();
            doMcAfeeActionsResponse = await agent.DoMcAfeeActionsAsync(doMcAfeeActionsRequest);

            if (doMcAfeeActionsResponse == null)
            {
                var ex = new InvalidOperationException("RequestResponder: Null response for DoMcAfeeActions");
                throw ex;
            }

            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = doMcAfeeActionsResponse.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }
        public Response LaunchUACControl(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("LaunchUACControl");

            SecurityCenterContract.DataTypes.LaunchApplication.LaunchApplicationResponse fireUpUACResponse = null;

            // The agent call is synchronous, so this method returns only after the launch result
            // is back.
            fireUpUACResponse = new SecurityCenter.SecurityCenterAgent().LaunchUACControl();

            if (fireUpUACResponse == null)
            {
                InvalidOperationException ex = new InvalidOperationException("RequestResponder: Null response for LaunchUACControlAsync");
                throw ex;
            }

            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = fireUpUACResponse.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        public Response LaunchBitLockerControl(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info("LaunchBitLockerControl");

            SecurityCenterContract.DataTypes.LaunchApplication.LaunchApplicationResponse fireupBitLockerResponse = null;

            // Same flow as LaunchUACControl, using the agent's LaunchBitLocker.
            fireupBitLockerResponse = new SecurityCenter.SecurityCenterAgent().LaunchBitLocker();
            
            if (fireupBitLockerResponse == null)
            {
                InvalidOperationException ex = new InvalidOperationException("RequestResponder: Null response for LaunchBitLockerAsync");
                throw ex;
            }

            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = fireupBitLockerResponse.ToJson(), Type = ResponseType.ASYNC_FINISHED };
        }

        public async Task OnVantageUninstallAsync(string appxPfn)
        {
            LogUtil.Logger.Info("OnVantageUninstallAsync, appxPfn:" + appxPfn);

            var agent = new SecurityCenter.SecurityCenterAgent();
            // Logs appxPfn and hands it to a fresh SecurityCenterAgent; the Wi-Fi agent takes no
            // part in this.
            await agent.ReactToUnInstallEventAsync(appxPfn);
        }

        public void OnUserLogin()
        {
            // System events from here down are forwarded one to one to the Wi-Fi agent, apart from
            // the delay on WLAN connect.
            WiFiSecurityAgent.OnSystemEventUserLogin();
        }

        public void OnSessionUnlock()
        {
            WiFiSecurityAgent.OnSystemEventSessionUnlock();
        }

        public async Task OnWlanConnected() {
            // The agent hears of the connection only after a 500 ms delay, so the returned task
            // completes no sooner than that.
            await Task.Delay(500);
            WiFiSecurityAgent.OnWlanMsmConnected();
        }

        public void OnWlanDisconnected() {
            WiFiSecurityAgent.OnWlanMsmDisconnected();
        }

        public void OnPowerChanged() {
            // Any power change reaches the agent as its resume-automatic event.
            WiFiSecurityAgent.OnPowerResumeAutomaticEvent();
        }

        public void OnWlanScanningCompleted() { 
            // Open Get-WiFiAssessment waits react only to the agent's WlanScanningCompleted event,
            // not to this call directly.
            WiFiSecurityAgent.OnWlanScanningCompleted();
        }

        #endregion //RequestResponder

    }
}
