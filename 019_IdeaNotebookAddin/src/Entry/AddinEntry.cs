/*
 * Acts as the add-in's entry point, exported through MEF as an IAddin. The host calls
 * HandleRequest, which forwards to RequestDispatcher and logs the result. The host also calls the
 * On* callbacks for custom, appx deployment, scheduler, session and exit events. Several callbacks
 * go to IdeaNotebookAgent's shared instance, either to restore defaults or to restore the charge
 * mode and then fire a ChargeModeChangeEvent with the mode read back. Scheduled tasks go to the
 * battery warranty and night charge toast helpers. The two static methods opt the add-in in and
 * out of undelayed logon and unlock notifications.
 */
using System.ComponentModel.Composition;
using System.Xml.XPath;
using IdeaNotebookAddin.PayloadTypes;
using IdeaNotebookAddin.ToastUtils;
using Evritra.Modern.Contracts.BatteryManagement;
using GarneVel.Addin;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace IdeaNotebookAddin.Entry
{
    /// <summary>
    /// The Export attribute lets a MEF container discover this class as an IAddin, and Name
    /// identifies it to the host.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// Package family names compared in OnAppxDeploymentEvent; uninstalling any one of these
        /// three packages resets system state to defaults.
        /// </summary>
        public const string VantageAppxPfn = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public const string VantageBetaAppxPfn = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        public const string VantageLePfn = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        public AddinEntry()
        {
            // Registry migration runs on every construction, before any request or event reaches
            // this instance.
            IdeaNotebookAgent.MigrateRegistry();
        }
        
        public override string Name
        {
            get { return "IdeaNotebookAddin"; }
        }

        public override Response HandleRequest(Request req, System.Action<Response> progressCallback)
        {
            // The response is returned unchanged; it is serialized only to write the trace line.
            var res = RequestDispatcher.HandleRequest(req, progressCallback);
            LogUtil.Logger.Trace("Response returned: " + res.ToIntentedJson());
            return res;
        }

        public override void OnCustomEvents(Event @event)
        {
            // Null events are ignored. Names are compared case-insensitively with the invariant
            // culture, and names that match neither branch are dropped without logging.
            if (@event == null)
            {
                return;
            }
            // Messaging notifications pass the whole event to the contract message handler.
            if (@event.Name.Equals("IdeaNotebookAddin_MessagingNotification", System.StringComparison.InvariantCultureIgnoreCase))
            {
                ContractHandlers.MessageHandler.HandleNotification(@event);
            }
            else if(@event.Name.Equals("UnloadBaiyingEvent", System.StringComparison.InvariantCultureIgnoreCase))
            {
                //When another addin is going to exit, restore defaults.
                IdeaNotebookAgent.GetInstance().RestoreDefault();
            }
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }
            // Only uninstall triggers matter here; other deployment triggers and other packages
            // are ignored.
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
            {
                if (eventArgs.AppxPfn == AddinEntry.VantageAppxPfn || eventArgs.AppxPfn == AddinEntry.VantageBetaAppxPfn || eventArgs.AppxPfn == AddinEntry.VantageLePfn)
                {
                    LogUtil.Logger.Trace("Vantage Uninstallation Event Trigger");
                    //recover default system states
                    IdeaNotebookAgent.GetInstance().RestoreDefault();
                }
            } 
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }

            // These task names must match the registered schedules. For example,
            // NightChargeToastEvent is the name used by
            // NightChargeToastUtils.RegisterUnRegisterNightChargeScheduleEvent, so renaming either
            // side stops that toast from firing.
            if (eventArgs.TaskName.Equals("IdeaNotebookAddinDailyEvent", System.StringComparison.InvariantCultureIgnoreCase))
            {
                BatWarrantyToastUtils.CheckAndPopBatWarrantyToast();
            }
            else if (eventArgs.TaskName.Equals("NightChargeToastEvent", System.StringComparison.InvariantCultureIgnoreCase))
            {
                NightChargeToastUtils.HandleBatteryNightChargeToast();
            }
        }
        
        /// <summary>
        /// Handle session change event to trigger init states after session logon
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }
            // The logon tag makes this block run once: the first logon sets the tag, and later
            // logons skip the block while the tag exists. The restore must come before
            // GetBatteryChargeMode so the fired event carries the restored mode.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon && !IdeaNotebookAgent.DoesSessionLogonTagExist())
            {
                IBatteryManagement biosAgent = IdeaNotebookAgent.GetInstance();
                // do restore
                biosAgent.RestoreChargeMode();
                // Notify charge mode change
                EventUtils.FireCustomEvent(EventUtils.CustomEventType.ChargeModeChangeEvent, biosAgent.GetBatteryChargeMode().ToJson());

                // Mark session inited
                IdeaNotebookAgent.SetSessionLogonTag();
            }

            // This check is separate from the tagged block, so the schedule refresh and the ITS
            // cleanup run on every logon.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                //Register or unregister night charge toast schedule event
                NightChargeToastUtils.UpdateNightChargeScheduleEvent();

                // Removes the ITS auto-transition toast values first, then drops the ITS registry
                // change subscription.
                ITSRegistryHelper.RegRemoveItsAutoTransitionToastValues();
                ITSRegistryHelper.UnregisterITSRegistryChangeEvent();
            }
        }

        public override void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }
            // Unlike OnSessionChange, this has no tag, so every logon and every unlock restores
            // the charge mode and announces it again.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon ||
                eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                IBatteryManagement biosAgent = IdeaNotebookAgent.GetInstance();
                // do restore
                biosAgent.RestoreChargeMode();
                // Notify charge mode change
                EventUtils.FireCustomEvent(EventUtils.CustomEventType.ChargeModeChangeEvent, biosAgent.GetBatteryChargeMode().ToJson());
            }
        }

        public override void OnExiting()
        {
            LogUtil.Logger.Info("OnExiting. Addin is going to be killed");
            // On exit, only the ArmKBL event subscription is released; no defaults are restored
            // here.
            IdeaNotebookAgent.GetInstance().UnRegisterArmKBLEvent();
        }

        /// <summary>
        /// Returns EventHelper's status code unchanged, so callers must interpret it themselves.
        /// </summary>
        public static int RegisterUndelayedSessionChangeEvents()
        {
            var subArg = new UndelayedSessionChangeSubArgs()
            {
                Triggers = new SessionChangeTrigger[]
                {
                    SessionChangeTrigger.SessionLogon,
                    SessionChangeTrigger.SessionUnlock
                }
            };
            
            LogUtil.Logger.Info("Opted in for UndelayedSessionChange events");
            
            return EventHelper.RegisterEvent(subArg);
        }

        /// <summary>
        /// Builds the same logon and unlock trigger set as RegisterUndelayedSessionChangeEvents so
        /// the same subscription is removed. The two trigger arrays must stay in sync.
        /// </summary>
        public static int UnregisterUndelayedSessionChangeEvents()
        {
            var subArg = new UndelayedSessionChangeSubArgs()
            {
                Triggers = new SessionChangeTrigger[]
                {
                    SessionChangeTrigger.SessionLogon,
                    SessionChangeTrigger.SessionUnlock
                }
            };
            
            LogUtil.Logger.Info("Opted out for UndelayedSessionChange events");
            
            return EventHelper.UnRegisterEvent(subArg);
        }
    }
}
