/*
 * Serves as the add-in's entry point, which the host finds through MEF, and passes each host event
 * to EventDispatcher and each request to RequestDispatcher. Some events get extra work on top of
 * that. Uninstall resets settings and removes wireless data, install starts the game tool, and a
 * logon or unlock re-initializes the agents. A network change updates
 * SmartAntennaResponder.BHasInternet before forwarding. On x64, a change to the AIChipStatusState
 * registry value is passed on to SmartFpsAgent.
 */
namespace SmartDisplayAddin.Entry
{
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Addin;
    using Evritra.VantageService.Utilities.Contract;
    using Evritra.VantageService.Utilities.EventHub;
    using Evritra.VantageService.Utilities.EventHub.EventArgs;
    using Microsoft.Win32;
    using SmartDisplayAddin.ContractHandlers;
    using SmartDisplayAddin.Entry.Dispatcher;
    using SmartWirelessAddin.ContractHandlers;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The export is typed as GarneVel.Addin.IAddin, so MEF offers this class to the host under
    /// that contract and not under AddinBase.
    /// </summary>
    [Export(typeof(GarneVel.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        static AddinEntry()
        {
        }

        /// <summary>
        /// Removes the SmartWireless registry key and its ProgramData folder on uninstall. Each
        /// step has its own try, so a failed key delete still lets the folder delete run.
        /// DeleteSubKey throws if the key is missing or has subkeys, and that error is only logged.
        /// </summary>
        private void DisposeSmartWireless()
        {
            LogUtil.Logger.Info("uninstall delete back path.");
            try
            {
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Evritra\VantageService\AddinData\SmartWirelessAddin\SmartWireless");
                LogUtil.Logger.Info("uninstall delete status data.");
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("Delete error " + exception.Message);
            }
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The folder lies under "Evritra\Vantage", while the registry key above lies under
            // "Evritra\VantageService".
            folderPath = folderPath + @"\Evritra\Vantage\AddinData\SmartWirelessAddin";
            try
            {
                if (Directory.Exists(folderPath))
                {
                    // The recursive flag deletes the folder with all its contents. Without it, a
                    // non-empty folder would throw an IOException.
                    Directory.Delete(folderPath, true);
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("Delete error " + exception.Message);
            }
        }

        /// <summary>
        /// Asks the agent for its repair status through ref parameters. Only status 1 unlocks
        /// recovery, and any other value just logs that value.
        /// </summary>
        private void DoRecoveryWork()
        {
            int status = 0;
            int count = 0;
            SmartWirelessAgent.GetInstance().GetRepairStatus(ref status, ref count);
            if (status == 1)
            {
                SmartWirelessAgent.GetInstance().UnlockRecovery();
                LogUtil.Logger.Info($"do wlan recovery. state = {status}");
            }
            else
            {
                LogUtil.Logger.Info($"not recovery. state = {status}");
            }
        }

        /// <summary>
        /// Reads the GPU OC ability. Values 1 and 2 log one message and any other value logs the
        /// other, with nothing else done in either branch.
        /// </summary>
        private void DoGpuOCRecoveryWork()
        {
            int ability = 0;
            ability = SmartOCAgent.GetInstance().GetAbility();
            if ((ability == 1) || (ability == 2))
            {
                LogUtil.Logger.Info($"do gpuoc recovery. ability = {ability}");
            }
            else
            {
                LogUtil.Logger.Info($"gpuoc not recovery. ability = {ability}");
            }
        }

        private void DoSRRecoveryWork()
        {
            int ability = 0;
            ability = SmartSuperResolutionAgent.GetInstance().GetAbility();
            if ((ability == 1) || (ability == 2))
            {
                LogUtil.Logger.Info($"do SR recovery. ability = {ability}");
            }
            else
            {
                LogUtil.Logger.Info($"SR not recovery. ability = {ability}");
            }
        }

        /// <summary>
        /// Forwards the event first, then acts on the trigger. On uninstall,
        /// SmartDispalyResponder.Uninstall resets settings before the wireless data is deleted. On
        /// install, the SE game tool is started.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
            {
                LogUtil.Logger.Info("uninstall, reset pc settings.");
                SmartDispalyResponder.Uninstall();
                this.DisposeSmartWireless();
            }
            if (eventArgs.Trigger == AppxDeploymentTrigger.Install)
            {
                SmartWirelessAgent.GetInstance().StartSEGameTool();
            }
        }

        public override void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }

        /// <summary>
        /// The base class handles exiting first, and the LuminousNB agent is uninitialized after
        /// it.
        /// </summary>
        public override void OnExiting()
        {
            base.OnExiting();
            LuminousNBAgent.GetInstance().UnInitialize();
            LogUtil.Logger.Info("OnExiting");
        }

        /// <summary>
        /// The nullable flag has three cases. False sets BHasInternet to false, true sets it to
        /// true, and null leaves it as it was. The flag is updated before the event is forwarded.
        /// </summary>
        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            bool? isConnected = eventArgs.IsConnected;
            if ((isConnected.GetValueOrDefault() == false) && isConnected.HasValue)
            {
                SmartAntennaResponder.BHasInternet = false;
                LogUtil.Logger.Debug("wlan change. disable SmartAntenna function.");
            }
            else
            {
                isConnected = eventArgs.IsConnected;
                if (isConnected.GetValueOrDefault())
                {
                    SmartAntennaResponder.BHasInternet = true;
                    LogUtil.Logger.Debug("wlan change. enable SmartAntenna function.");
                }
            }
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        /// <summary>
        /// After forwarding, reacts only when the process is 64-bit and the value name is exactly
        /// "AIChipStatusState". A new value of "1" is sent as {"status":1} to SetFpsStatus, and
        /// keep-alive is then requested.
        /// </summary>
        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
            if ((RuntimeInformation.ProcessArchitecture == Architecture.X64) && eventArgs.ValueName.Equals("AIChipStatusState"))
            {
                LogUtil.Logger.Info("AIChipStatusState:==" + eventArgs.NewValue.ToString());
                string json = "{\"status\":" + eventArgs.NewValue.ToString() + "}";
                string result = "";
                SmartFpsAgent.GetInstance().CallMethod("SetFpsStatus", json, result);
                if (eventArgs.NewValue == "1")
                {
                    // The name passed to Setup matches the Name property.
                    AddinEnvironment.Setup("SmartDisplayAddin");
                    bool keepAliveGranted = AddinEnvironment.RequestKeepAlive();
                    LogUtil.Logger.Info("RequestKeepAlive " + keepAliveGranted.ToString());
                }
            }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        /// <summary>
        /// On logon or unlock, the agents are re-initialized in a fixed order. InitStatus runs
        /// before DoRecoveryWork reads the repair status. Other triggers are only logged and
        /// forwarded.
        /// </summary>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info($"OnSessionChange {eventArgs.Trigger}");
            if ((eventArgs.Trigger == SessionChangeTrigger.SessionLogon) || (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock))
            {
                LogUtil.Logger.Info("SessionLogon do wlan recovery.");
                SmartWirelessAgent.GetInstance().InitStatus();
                this.DoRecoveryWork();
                this.DoGpuOCRecoveryWork();
                this.DoSRRecoveryWork();
                SECameraAgent.GetInstance().GetCameraAbility();
                SmartWirelessAgent.GetInstance().StartSEGameTool();
                SmartFpsAgent.GetInstance().Initialize();
                LuminousNBAgent.GetInstance().requestkeeplive();
                SELuminousAgent.GetInstance().GetAbility();
                AddinStatusMgrHandlers.AddinStatusMgr.Instance.Init();
            }
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }

        /// <summary>
        /// Requests go straight to RequestDispatcher, and the progress callback is passed through
        /// unchanged.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override string Name =>
            "SmartDisplayAddin";
    }
}
