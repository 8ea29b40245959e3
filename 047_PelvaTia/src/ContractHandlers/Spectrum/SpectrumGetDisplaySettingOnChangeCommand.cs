/*
 * Serves a long-running request that streams display settings as they change. When the request
 * carries an IntermediateResponseDuration setting, Handler opens a named system event and a timer.
 * WaitForSettingsChange then pushes the current settings through the progress callback each time
 * that event fires, and fills the final response once the wait ends. Without that setting the
 * current settings are returned at once. GetCurrentSettingsStatus is the single place that reads
 * the agent and shapes the success or error-code-1 response.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using PelvaTia.Entry.Dispatcher;
using PelvaTia.PayloadTypes.Spectrum;
using Spectrum.Contract;

namespace PelvaTia.ContractHandlers.Spectrum
{
    [ExcludeFromCodeCoverage]
    public class SpectrumGetDisplaySettingOnChangeCommand
    {
        /// <summary>
        /// Name of the system-wide event handle that signals a settings change; it is opened, not
        /// created, here.
        /// </summary>
        private const string EVENTNOTIFYTOUI = "Spectrum_StatusChanged_Event";
        
        public static Response Handler(Request request, Action<Response> progressCallback = null)
        {
            Response res = new Response();
            // A request without a cancel handle gets an empty default Response, since the wait
            // below needs that handle as its first slot.
            if (request.CancelEventHandle != null)
            {
                try
                {
                    var payload = Serialization<DisplaySettingsRequestPayload>.FromJson(request.Payload);
                    // An empty or missing setting list skips the wait and returns the current
                    // settings immediately.
                    if (payload != null && payload.List != null && payload.List.Items.Count != 0)
                    {
                        // The duration is parsed as a TimeSpan string, e.g. "00:05:00" for five
                        // minutes; text that fails to parse aborts through the exception and the
                        // catch below.
                        var durationSetting = payload.List.Items.Find(setting => setting.key == "IntermediateResponseDuration");
                        if (!TimeSpan.TryParse(durationSetting.value, out TimeSpan duration))
                        {
                            throw new ArgumentNullException();
                        }
                        // If no event with this name exists, OpenExisting throws and the request
                        // ends with an empty payload.
                        using (var settingsChangeHandle = EventWaitHandle.OpenExisting(EVENTNOTIFYTOUI))
                        {
                            if (settingsChangeHandle == null)
                            {
                                throw new Exception();
                            }
                            // The token source cancels itself once the duration elapses, so its
                            // WaitHandle becomes signaled then and serves as the end-of-stream
                            // handle.
                            using (var timeoutSource = new CancellationTokenSource(duration))
                            {
                                WaitForSettingsChange(progressCallback, request.CancelEventHandle, settingsChangeHandle, timeoutSource.Token.WaitHandle, ref res);
                            }
                        }
                    }
                    else
                    {
                        GetCurrentSettingsStatus(ref res);
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a cancel raised by the wait loop, leaves an empty
                    // payload; ErrorCode keeps whatever was already set.
                    res.Payload = string.Empty;
                }
            }
            return res;

        }

        /// <summary>
        /// Loops until cancel, duration end or a quiet minute, sending a snapshot per change, then
        /// writes the final snapshot into res.
        /// </summary>
        private static void WaitForSettingsChange(Action<Response> progressCallback, WaitHandle cancelEventHandle, WaitHandle settingsChangeHandle, WaitHandle timeoutHandle, ref Response res)
        {
            // The array order fixes the index WaitAny returns: 0 is cancel, 1 is settings changed,
            // 2 is duration elapsed.
            WaitHandle[] settingsHandles = new WaitHandle[3] { cancelEventHandle, settingsChangeHandle, timeoutHandle };
            while (true)
            {
                // Each wait is capped at 60 seconds, and a quiet minute returns WaitTimeout, which
                // ends the loop. Example: with a 5-minute duration and one change at 30 s, the
                // loop sends one update and then stops at 90 s if nothing else fires.
                int handleId = WaitHandle.WaitAny(settingsHandles, 60000);
                if(handleId == 0)
                {
                    // Cancellation becomes an exception so that Handler's catch returns an empty
                    // payload instead of a final reading.
                    throw new Exception();
                }
                else if (handleId == 1)
                {
                    // A fresh Response for each change keeps intermediate payloads apart from the
                    // final one in res.
                    Response intermediateRes = new Response();
                    GetCurrentSettingsStatus(ref intermediateRes);
                    progressCallback.Invoke(intermediateRes);
                }
                else if(handleId == 2 || handleId == WaitHandle.WaitTimeout)
                {
                    break;
                }
            }
            // Only the normal end of the loop reaches this line, which gives the caller a last
            // snapshot.
            GetCurrentSettingsStatus(ref res);
        }

        /// <summary>
        /// Writes the agent's current display settings into res as JSON. A null result or any
        /// exception yields an empty payload, ErrorCode 1 and ErrorDesc "Error".
        /// </summary>
        private static void GetCurrentSettingsStatus(ref Response res)
        {
            try
            {
                var response = SpectrumSettingsAgent.GetDisplaySettings();
                if (response != null)
                {
                    res.Payload = response.ToJson();
                }
                else
                {
                    res.Payload = string.Empty;
                    res.ErrorCode = 1;
                    res.ErrorDesc = "Error";
                }
            }
            catch (Exception)
            {
                res.Payload = string.Empty;
                res.ErrorCode = 1;
                res.ErrorDesc = "Error";
            }
        }
        public static readonly CommandHandlerOnChange Handle = Handler;

    }
}
