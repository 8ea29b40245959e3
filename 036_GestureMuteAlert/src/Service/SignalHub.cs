/*
 * Runs a singleton RPC server that passes raw byte requests from trusted client processes to every
 * subscriber of a static async event and sends back their merged reply. Setting RpcEndpoint stops
 * any earlier server and starts one on the new endpoint, wiring in a text handler that echoes
 * trusted requests and a raw handler. The raw handler stores a PendingRequest under a fresh Guid,
 * runs each event handler on the thread pool, and blocks until the last reply arrives.
 * CompletePendingRequest then joins the non-empty replies and completes the waiting task, and its
 * text is Base64-decoded into the response bytes.
 */
using GestureMuteAlert.Utils;
using GarneVel;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GestureMuteAlert.Service
{
    public class SignalHub
    {
        /// <summary>
        /// Lazy creates the instance only once, on the first GetInstance call, even when several
        /// callers arrive at the same time.
        /// </summary>
        private static readonly Lazy<SignalHub> _instance = new Lazy<SignalHub>(() => new SignalHub());

        private GarneVel.RpcServer _rpcServer;
        private readonly byte[] _defaultResponse = { (byte)PipeOutData.Default, (byte)PipeDataParam.Default };
        private readonly byte[] _errorResponse = { (byte)PipeOutData.Error, (byte)PipeDataParam.Default };
        /// <summary>
        /// This dictionary is static and shared by all requests. Each entry lives from the fan-out
        /// until completion removes it; the TryRemove after the wait clears any entry that is still
        /// left.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, PendingRequest> _pendingRequests = new ConcurrentDictionary<Guid, PendingRequest>();

        /// <summary>
        /// Subscribers receive the raw request and its Guid and return Base64 text or null. The
        /// invocation list is read when a request arrives, so a subscriber added later misses that
        /// request.
        /// </summary>
        public static event Func<byte[], Guid, Task<string>> PipeDataArrivedAsync;

        private SignalHub()
        {
            Init();
        }

        /// <summary>
        /// This property is write-only. A null or empty value is ignored and leaves the current
        /// server running.
        /// </summary>
        public string RpcEndpoint
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    UpdateRpcChannel(value);
                }
            }
        }

        public static SignalHub GetInstance()
        {
            return _instance.Value;
        }

        private static void CompletePendingRequest(Guid id)
        {
            // TryRemove lets only one caller proceed when several handler tasks see the count
            // reached at once, so the result is set a single time.
            if (!_pendingRequests.TryRemove(id, out var pending))
            {
                return;
            }

            pending.TimeoutCts.Cancel();

            // Null and empty replies are dropped: for example, replies "QQ==", null and "" join to
            // "QQ==". The order of the bag is not the order in which replies were added.
            var responseStr = string.Join("|", pending.Responses.Where(reply => !string.IsNullOrEmpty(reply)));
            LogUtil.Logger.Info($"merged response {id}, string: {responseStr}, length {responseStr.Length}");

            pending.Tcs.TrySetResult(responseStr);
        }

        private void Init()
        {
            LogUtil.Logger.Info("SignalHub init");
        }

        private void UpdateRpcChannel(string endpoint)
        {
            // The previous server is stopped before it is replaced; on the first call there is
            // none.
            _rpcServer?.Stop();

            LogUtil.Logger.Info("create new rpc server: " + endpoint);
            _rpcServer = new GarneVel.RpcServer(endpoint);

            _rpcServer.Start(RequestHandler, RawRequestHandler);
        }

        private bool RequestHandler(string request, out string response, uint clientPid)
        {
            LogUtil.Logger.Info($"Receive request from {clientPid}: {request}");
            if (!ProcTrustedStatusHelper.IsTrusted(clientPid))
            {
                LogUtil.Logger.Error($"UnTrusted caller {clientPid}");
                response = null;
                return false;
            }

            // A trusted text request is answered with its own content.
            response = request;
            return true;
        }

        private bool RawRequestHandler(byte[] request, out byte[] response, uint clientPid)
        {
            var id = Guid.NewGuid();
            // request[0] is read only when the array is not empty.
            LogUtil.Logger.Info($"Receive raw request from pid({clientPid}): {(request.Length > 0 ? Enum.GetName(typeof(PipeInData), request[0]) : "empty")}");
            if (!ProcTrustedStatusHelper.IsTrusted(clientPid))
            {
                LogUtil.Logger.Error($"UnTrusted caller {clientPid}, return error response");
                response = _errorResponse;
                return false;
            }

            if (PipeDataArrivedAsync == null)
            {
                LogUtil.Logger.Warn("there is no any winform registered the event handler, return default response");
                response = _defaultResponse;
                return true;
            }

            var handlers = PipeDataArrivedAsync.GetInvocationList();
            // This loop blocks the RPC thread and re-reads the subscriber list once a second until
            // at least three handlers are registered.
            while (handlers.Length < 3)
            {
                LogUtil.Logger.Warn("no enough winform registered, wait for more moments");
                Thread.Sleep(1000);
                handlers = PipeDataArrivedAsync.GetInvocationList();
            }

            // ExpectedCount is the length of the list at this moment, so a subscriber added
            // afterwards is neither called nor awaited.
            var pending = new PendingRequest { ExpectedCount = handlers.Length };
            _pendingRequests[id] = pending;

            foreach (var h in handlers)
            {
                var handler = (Func<byte[], Guid, Task<string>>)h;
                Task.Run(async () =>
                {
                    try
                    {
                        var reply = await handler(request, id);
                        // A null reply or a thrown exception adds a null entry, so the count still
                        // reaches ExpectedCount; null entries are skipped when merging.
                        if (reply != null)
                        {
                            LogUtil.Logger.Info($"add task {id} response: {reply}");
                            pending.Responses.Add(reply);
                        }
                        else
                        {
                            LogUtil.Logger.Warn("return null, need confirm");
                            pending.Responses.Add(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"Handler error: {ex}");
                        pending.Responses.Add(null);
                    }
                    finally
                    {
                        LogUtil.Logger.Info($"checked cycle: {pending.Responses.Count}, expected: {pending.ExpectedCount} for {id}");
                        // The task whose Add brings the count up to ExpectedCount triggers
                        // completion; for example, with three handlers the third Add makes Count
                        // 3.
                        if (pending.Responses.Count >= pending.ExpectedCount)
                        {
                            CompletePendingRequest(id);
                        }
                    }
                }, pending.TimeoutCts.Token);
            }

            // Waits with no time limit until CompletePendingRequest sets the result.
            if (pending.Tcs.Task.Wait(-1))
            {
                try
                {
                    if (!string.IsNullOrEmpty(pending.Tcs.Task.Result))
                    {
                        // The merged text is decoded as Base64; a decoding failure is caught below
                        // and answered with the error response.
                        response = Convert.FromBase64String(pending.Tcs.Task.Result);
                    }
                    else
                    {
                        LogUtil.Logger.Info("received empty data from all tasks, return default empty response");
                        response = new byte[] { (byte)PipeOutData.Default, (byte)PipeDataParam.Default };
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("cannot convert received data: " + pending.Tcs.Task.Result + ", " + ex.Message + ", return error response");
                    response = _errorResponse;
                }
            }
            else
            {
                response = _errorResponse;
                LogUtil.Logger.Warn("response timeout");
            }

            _pendingRequests.TryRemove(id, out _);

            // True is returned even when the response is the error response; only an untrusted
            // caller gets false.
            return true;
        }
    }

    internal class PendingRequest
    {
        public int ExpectedCount { get; set; }
        /// <summary>
        /// With RunContinuationsAsynchronously, TrySetResult inside a handler task does not run
        /// continuations inline on that task's thread.
        /// </summary>
        public TaskCompletionSource<string> Tcs { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        public CancellationTokenSource TimeoutCts { get; } = new CancellationTokenSource();
        public ConcurrentBag<string> Responses { get; } = new ConcurrentBag<string>();
    }
}
