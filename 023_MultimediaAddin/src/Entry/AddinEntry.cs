/*
 * Entry class that the add-in host finds through its MEF export as an IAddin; it sends each
 * request to RequestDispatcher and reacts to host events. App uninstall and a custom unload event
 * both restore camera, Dolby, app-scenario, battery-toast and support-schedule state in the same
 * order. Scheduler events run the toast or health-report job whose task name matches. A session
 * unlock clears plugin and feature registry data and refreshes the battery schedules. Components
 * are reached through their singleton accessors, mostly with null-conditional calls so that a
 * missing instance is skipped.
 */
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using MultimediaAddin.ContractHandlers;
using MultimediaAddin.ContractHandlers.AppScenario;
using MultimediaAddin.ContractHandlers.Battery;
using MultimediaAddin.ContractHandlers.Camera;
using MultimediaAddin.ContractHandlers.Dolby;
using MultimediaAddin.ContractHandlers.Support;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub;
using System.Management;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;


namespace MultimediaAddin.Entry
{
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public AddinEntry()
        {

        }

        public override string Name
        {
            get
            {
                return "MultimediaAddin";
            }
        }

        /// <summary>
        /// Every request first goes to the debug hooks of three components and then to the
        /// dispatcher, whose Response is returned unchanged.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            BatteryToast.Instance().LocalTestForDebug(req);
            BatteryToastEx.Instance().LocalTestForDebug(req);
            SupportSchedule.Instance().LocalTestForDebug(req);
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }
            // Only the UnInstall trigger does any work here; other triggers are ignored.
            if (eventArgs.Trigger == AppxDeploymentTrigger.UnInstall)
            {
                LogUtil.Logger.Info("OnAppxDeploymentEvent: uninstall");
                CameraAccess.Instance?.RestoreDefaultAsync(string.Empty);
                DolbyAccess.GetInstance()?.AppUninstall();
                AppScenarioAgent.GetInstance()?.RestoreStatus((int)FNMode.AppUninstall);
                BatteryToast.Instance()?.Restore();
                BatteryToastEx.Instance()?.Restore();
                SupportSchedule.Instance()?.Restore();
            }
        }

        public override void OnExiting()
        {
            // On host exit only the app-scenario state is restored, and it uses the AddinExit mode
            // instead of AppUninstall.
            AppScenarioAgent.GetInstance()?.RestoreStatus((int)FNMode.AddinExit);
            LogUtil.Logger.Info("OnExiting");
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {

            // Logs null when eventArgs is null, before the check below returns.
            LogUtil.Logger.Info(eventArgs?.ToIntentedJson());
            try
            {
                if (eventArgs == null)
                {
                    return;
                }
                else
                {
                    // Acts only when a process of that package family exits and its path does not
                    // contain RuntimeBroker. A null ProcessFullPath throws here and ends in the
                    // catch, as would a null result from DolbyAccess.GetInstance.
                    if ((eventArgs.Trigger == ProcMonitorTrigger.Exit) && !eventArgs.ProcessFullPath.Contains("RuntimeBroker") && eventArgs.AppxPfn == "E046963F.EvritraCompanion_k1h2ywk1493x8")
                    {
                        LogUtil.Logger.Info("Vantage exit. Ready to cancel callback");
                        DolbyAccess.GetInstance().SetDolbyConnectionFlag(true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("OnProcMonEvent exception! Msg = " + ex.Message);
            }
        }

        #region event handlers

        public override void OnCustomEvents(Event e)
        {
            LogUtil.Logger.Info("OnCustomEvents trigger: " + e?.ToIntentedJson());
            // Runs the same sequence as the uninstall branch of OnAppxDeploymentEvent, selected by
            // event name. A null event makes this comparison false.
            if (e?.Name == "UnloadBaiyingEvent")
            {
                LogUtil.Logger.Info(e.ToIntentedJson());
                LogUtil.Logger.Info("UnloadBaiyingEvent");
                CameraAccess.Instance?.RestoreDefaultAsync(string.Empty);
                DolbyAccess.GetInstance()?.AppUninstall();
                AppScenarioAgent.GetInstance()?.RestoreStatus((int)FNMode.AppUninstall);
                BatteryToast.Instance()?.Restore();
                BatteryToastEx.Instance()?.Restore();
                SupportSchedule.Instance()?.Restore();
            }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnSchedulerEvent trigger: " + eventArgs?.ToIntentedJson());
            // Task names are compared in order and the first match runs. Unknown names or a null
            // eventArgs do nothing.
            if (eventArgs?.TaskName == BatteryToast.ScheduleName)
            {
                BatteryToast.Instance()?.PopToast();
            }
            else if (eventArgs?.TaskName == BatteryToastEx.ScheduleName)
            {
                BatteryToastEx.Instance()?.PopToast();
            }
            else if (eventArgs?.TaskName == SupportSchedule.ScheduleName)
            {
                SupportSchedule.Instance()?.RunHealthReportSchedule();
            }
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnSessionChange trigger: " + eventArgs?.ToIntentedJson());
            if (eventArgs?.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                // Registry cleanup runs first. DeletedPluginsRegKey does not catch errors, so a
                // failure there skips the remaining steps and leaves this handler.
                CommonRequest.DeletedPluginsRegKey();
                CommonRequest.RemoveFeatureRegKey();
                // The returned instances are discarded, so these two calls only obtain the
                // singletons.
                DolbyAccess.GetInstance();
                AppScenarioAgent.GetInstance();
                BatteryToast.Instance().UpdateSchedule();
                BatteryToastEx.Instance().UpdateSchedule();
            }
        }

        #endregion
    }
}
