/*
 * A MEF-exported add-in named "SelveZo" receives requests and system events from the host. A
 * static lock serializes request handling, so only one request is dispatched at a time across all
 * instances, and each response payload is logged. Process-monitor and device-change events go to
 * EventDispatcher without taking the lock.
 */
using System.ComponentModel.Composition;
using GarneVel.Addin;
using SelveZo.Entry.Dispatcher;
using System;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;

namespace SelveZo.Entry
{
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name { get { return "SelveZo"; } }
        /// <summary>
        /// The lock is static so every AddinEntry instance shares it; the static constructor
        /// creates it once.
        /// </summary>
        private static object _lockInstace;

        static AddinEntry()
        {
            _lockInstace = new object();
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            lock(_lockInstace)
            {
                var response = RequestDispatcher.HandleRequest(req, progressCallback);
                LogUtil.Logger.Info(response?.Payload?.ToString() ?? string.Empty);
                return response;
            }
        }

        public override void OnProcMonEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnDeviceChange(Evritra.VantageService.Utilities.EventHub.EventArgs.DeviceChangeEventArgs eventArgs)
        {
           EventDispatcher.OnDeviceChange(eventArgs);
        }
    }
}
