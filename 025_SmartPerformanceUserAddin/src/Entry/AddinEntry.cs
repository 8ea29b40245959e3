/*
 * Connects the addin to its host. The MEF Export attribute publishes the class as an IAddin, and
 * each override passes its input straight to a static dispatcher. Requests go to
 * RequestDispatcher, which picks a handler by contract and command and returns that handler's
 * Response; system events go to EventDispatcher. No state is kept here, so changes in behavior
 * belong in the dispatchers.
 */
using System.ComponentModel.Composition;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using SmartPerformanceUserAddin.Entry.Dispatcher;

namespace SmartPerformanceUserAddin.Entry
{
    /// <summary>
    /// The Export attribute lets a MEF container that imports IAddin discover and create this class
    /// without a direct reference to it.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        static AddinEntry()
        {
        }

        /// <summary>
        /// A fixed verbatim literal, independent of the assembly or type name.
        /// </summary>
        public override string Name => @"SmartPerformanceUserAddin";

        public override Response HandleRequest(Request req,
            System.Action<Response> progressCallback)
        {
            // Returns the dispatcher's Response unchanged, and passes progressCallback unchanged
            // to the selected handler.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }
    }
}
