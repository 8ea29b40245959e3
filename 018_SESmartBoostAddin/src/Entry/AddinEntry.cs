using System;
using System.ComponentModel.Composition;
using SESmartBoostAddin.ContractHandlers;
using SESmartBoostAddin.Entry.Dispatcher;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace SESmartBoostAddin.Entry
{
    /// <summary>
    /// AddinEntry
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// Addin name
        /// </summary>
        public override string Name
        {
            get
            {
                return "SESmartBoostAddin";
            }
        }

        /// <summary>
        /// HandleRequest
        /// </summary>
        /// <param name="req">request</param>
        /// <param name="progressCallback">callback action</param>
        /// <returns>Response</returns>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // PC Experience will call this function to pass contract request from C# client
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// OnAppxDeploymentEvent
        /// </summary>
        /// <param name="eventArgs">event args</param>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);

            // The event dispatcher only logs the uninstall here; the SmartBoost reset is done
            // after it.
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
            {
                // Reset SmartBoost
                SmartBoostAgent.GetInstance().Reset();
            }
        }

        /// <summary>
        /// Receive custom event
        /// </summary>
        /// <param name="e">event args</param>
        public override void OnCustomEvents(Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        /// <summary>
        /// OnSessionChange
        /// </summary>
        /// <param name="eventArgs">eventArgs</param>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info($"OnSessionChange {eventArgs.Trigger}");

            // Add notification after user logged on.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                // AddNotification makes synchronous RPC calls, so logon handling waits for them to
                // finish.
                SESmartBoostAgent.Instance.AddNotification();
            }

            EventDispatcher.OnSessionChange(eventArgs);
        }
    }
}
