/*
 * Runs one RPC request at a time per instance on the thread pool, relaying progress, success and
 * error to script callbacks and logging timing through ContractPerformance. All instances share
 * one static RpcClient. The _taskRunning flag rejects overlapping calls, and Cancel sets _cancel,
 * which the progress callback checks.
 */
using GarneVel.RpcCommon;
using DraneVo.Features.Metrics.Helper;
using System;
using System.Diagnostics;
using System.Threading;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components.RpcClients
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class VantageRpcClient 
    {
        private bool _cancel;
        private bool _taskRunning = false;
        private IVantageUiDispatcher uiDispatcher = null;

        private static readonly GarneVel.RpcClient RpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

        public VantageRpcClient(IVantageUiDispatcher dispather)
        {
            uiDispatcher = dispather;
        }

        /// <summary>
        /// A call made while a request is still running fails at once with "TaskRunning" and is
        /// logged with 0 ms elapsed.
        /// </summary>
        public void MakeRequestAsync(string request, object successCallback, object errorCallback, object progressCallback)
        {
            string response = null, errorMsg = null;
            if (_taskRunning == true)
            {
                new COMHelper(this.uiDispatcher).InvokeJsCallBack(errorCallback, errorMsg = "TaskRunning");
                ContractPerformance.SendContractPerformanceEvent(request, 0, null, errorMsg);
                return;
            }

            var timer = new Stopwatch();
            timer.Start();
            _taskRunning = true;
            // Reset so that a Cancel from an earlier request doesn't stop this one.
            _cancel = false;
            ThreadPool.QueueUserWorkItem(context =>
            {
                try
                {
                    response = RpcClient.MakeRequest(request, (callbackData) => {

                        // Progress stops the request when the app is shutting down, when Cancel
                        // was called, or when the script progress callback returns nonzero.
                        if (WidgetApp.IsShuttingDown || _cancel)
                            return RpcCallbackResult.Cancel;
                        var result = new COMHelper(this.uiDispatcher).InvokeJsCallBack(progressCallback, callbackData);              
                        if ( result != 0)
                            return RpcCallbackResult.Cancel;
                        return RpcCallbackResult.Continue;
                    },() => WidgetApp.IsShuttingDown ? RpcCallbackResult.Cancel : RpcCallbackResult.Continue);
                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(successCallback, response);
                }
                catch (Exception e)
                {
                    Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Error(errorMsg =  e.Message);
                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(errorCallback, errorMsg);
                }
                // Reached after both success and error, so every request sends one timing event
                // with its response or error text. The instance is then free for another call.
                timer.Stop();
                ContractPerformance.SendContractPerformanceEvent(request, timer.ElapsedMilliseconds, response, errorMsg);
                _taskRunning = false;
            });
        }

        public void Cancel()
        {
            _cancel = true;
        }
    }
}
