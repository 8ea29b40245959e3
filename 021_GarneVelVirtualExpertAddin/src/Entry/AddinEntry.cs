/*
 * Plugs into a host that composes add-ins through MEF. Host requests go straight to
 * RequestDispatcher, and each system event the host delivers is logged as indented JSON. A
 * scheduler event for the VPP scan task also starts a data collection, but only when the machine
 * setting userAgreement reads True.
 */
using GarneVel.Addin;
using GarneVel.VirtualExpertAddin.ContractHandlers.VPPContract;
using GarneVel.VirtualExpertAddin.PayloadTypes.VPPContract;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.ComponentModel.Composition;

namespace GarneVel.VirtualExpertAddin.Entry
{
    /// <summary>
    /// MEF composition finds this class through this export when the host imports IAddin.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name
        {
            get { return "VirtualExpertAddin"; }
        }

        public AddinEntry() : base()
        {
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // The dispatcher turns unknown contract or command pairs, and exceptions, into error
            // Responses that go back to the host as replies.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
            // This is the only handler that also runs the base class handling after logging.
            base.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(Event e)
        {
            Logger.Info(e?.ToIntentedJson());
        }
        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
            try
            {
                // TaskName is not checked for null, so a null TaskName throws at Equals and the
                // catch below logs it.
                if (eventArgs == null)
                    return;

                // string.Equals is ordinal and case-sensitive; any other task name is only logged.
                if (eventArgs.TaskName.Equals("GarneVel.VirtualExpert.VppScan"))
                {
                    string userAgreement = AddinSetting.LocalMachine.Read("userAgreement");
                    // Only the exact text True starts the scan; true, TRUE or a missing setting
                    // are logged as no agreement.
                    if (userAgreement != null && userAgreement == "True")
                    {
                        Logger.Info("Start VPP Scan");
                        // Same handler as the VPPContract CollectData request, called with an
                        // empty payload; its Response is discarded.
                        CollectDataCommand.Handle("");
                    }
                    else
                    {
                        Logger.Info("User agreement for VPP scan is not present");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception stops here, so a failing scan never reaches the host's scheduler
                // call.
                Logger.Error("Exception while invoking onScheduleEvent, " + ex.Message);
            }
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
        }
    }
}
