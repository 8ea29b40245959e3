/*
 * Starts a remote desktop session with the PIN from the request. A KeepLive timer sends "onGoing"
 * progress replies while Rescue.StartSession blocks. The int returned by StartSession serves two
 * roles: it is the session pid when IsSuccess accepts it, and otherwise it is the error code.
 */
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Threading;
using GarneVel.VirtualExpertAddin.RemoteDesktop;
using GarneVel.VirtualExpertAddin.Common;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel.VirtualExpertAddin.Utils;
using Newtonsoft.Json;

namespace GarneVel.VirtualExpertAddin.RemoteDesktopContract
{
    public class StartSessionRequest : Serialization<StartSessionRequest>
    {
        [JsonProperty("pin")]
        public string Pin { get; set; }
    }

    public static class StartSessionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("StartSessionCommand handle()");
            // The value -1 is only an initial value; it is always overwritten by StartSession
            // unless an exception escapes the try block.
            int pid = -1;

            using (var cts = new CancellationTokenSource())
            {
                CancellationToken token = cts.Token;
                // If the progress callback throws OperationCanceledException, the shared token is
                // cancelled. This is how the caller can abort StartSession through the token
                // passed at 414.
                KeepLive keepLive = new KeepLive(delegate (int times)
                {
                    try
                    {
                        progressCallback?.Invoke(new Response 
                        { 
                            Type = ResponseType.progress,
                            Payload = "onGoing"
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        cts.Cancel();
                    }
                }, 1000);

                keepLive.StartKeepLive();

                try
                {
                    var request = Serialization<StartSessionRequest>.FromJson(payload);
                    var rescue = new Rescue();
                    pid = rescue.StartSession(request.Pin, token);
                }
                finally
                {
                    // The finally block stops progress replies even when parsing or StartSession
                    // throws, and it runs before cts is disposed.
                    keepLive.StopKeepLive();
                }
            }

            if (ErrorUtils.IsSuccess(pid))
            {
                return new Response
                {
                    ErrorCode = (int)ErrorCode.Success,
                    ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                    Payload = new StartSessionResponse { LastError = (int)ErrorCode.Success, LastErrorMessage = ErrorUtils.ToMessage(ErrorCode.Success), Pid = pid.ToString() }.ToJson(),
                    Type = ResponseType.complete
                };
            }

            // On failure the returned value itself becomes the error code, and Pid is sent as an
            // empty string.
            return new Response
            {
                ErrorCode = pid,
                ErrorDesc = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(pid)),
                Payload = new StartSessionResponse { LastError = pid, LastErrorMessage = ErrorUtils.ToMessage(ErrorUtils.ToErrorCode(pid)), Pid = "" }.ToJson(),
                Type = ResponseType.complete
            };
        }
    }
}
