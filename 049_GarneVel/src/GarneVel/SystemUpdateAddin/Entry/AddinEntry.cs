using System;
using System.ComponentModel.Composition;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.Addin;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using Newtonsoft.Json;
using History = Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate;

namespace GarneVel.SystemUpdateAddin.Entry
{
    /// <summary>
    /// The System Update add-in: the commands of the SystemUpdate contract go to the agent, the
    /// host's schedule and logon events start its scheduled and pending work.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        private static readonly Lazy<SystemUpdateAgent> _agent = new Lazy<SystemUpdateAgent>(() =>
        {
            // A popup would leave WinForms' context on the calling thread, and the awaits after it
            // would wait for a message loop that the service does not run. Without a desktop
            // WinForms can't start (and no popup shows).
            try
            {
                System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            }
            catch (TypeInitializationException)
            {
            }
            var agent = new SystemUpdateAgent();
            SystemUpdateAgent.DownloadAndInstallHandler.Agent = agent;
            return agent;
        });

        public override string Name => "EvritraSystemUpdateAddin";

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // Do-UnloadPlugin asks whether other requests are running: it does not count itself.
            bool counted = req?.Command != ContractConstants.Get.CommandNameDoUnloadPlugin;
            if (counted) ContractAgent.RequestStarted();
            try
            {
                object result = Dispatch(_agent.Value, req, progressCallback ?? (r => { }));
                return new Response { Type = ResponseType.Final, Payload = JsonConvert.SerializeObject(result) };
            }
            catch (NotSupportedException e)
            {
                return new Response { Type = ResponseType.Error, ErrorCode = 404, ErrorDesc = e.Message };
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"{req?.Command} failed: {e}");
                return new Response { Type = ResponseType.Error, ErrorCode = 500, ErrorDesc = e.GetBaseException().Message };
            }
            finally
            {
                if (counted) ContractAgent.RequestFinished();
            }
        }

        private static object Dispatch(SystemUpdateAgent agent, Request req, Action<Response> progress)
        {
            if (req == null || !string.Equals(req.Contract, ContractConstants.ContractName, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("ContractNotSupported: " + req?.Contract);
            }
            string payload = string.IsNullOrEmpty(req.Payload) ? "{}" : req.Payload;
            uint sessionId = Evritra.VantageService.Utilities.ProcessUtil.ProcessLauncher.GetLoggedInUserSessionId();
            switch (req.Command)
            {
                case "Get-Capability":
                    return agent.GetCapabilities();
                case "Get-AvailableUpdates":
                    return agent.SystemUpdate_GetAvailableUpdates(Read<UpdateInformationRequest>(payload), progress).GetAwaiter().GetResult();
                case "Do-DownloadAndInstallUpdates":
                case ContractConstants.Get.CommandNameCommonDownloadAndInstall:
                    return agent.SystemUpdate_DownloadAndInstallUpdates(Read<DownloadAndInstallRequest>(payload), sessionId, req.ClientId, progress, null).GetAwaiter().GetResult().Item1;
                case "Do-ControlUpdateProgress":
                    return agent.SystemUpdate_ControlUpdateProgress(Read<ControlUpdateRequest>(payload));
                case "Get-Status":
                    return agent.SystemUpdate_GetStatus(Read<SystemUpdateStatusRequest>(payload), sessionId, progress).GetAwaiter().GetResult();
                case "Do-AutoUpdate":
                    return agent.SystemUpdate_DoAutoUpdate(Read<AutoUpdateRequest>(payload), req.ClientId);
                case "Set-Proxy":
                    return agent.SystemUpdate_SetProxy(Read<SetProxyRequest>(payload));
                case "Set-UNCCredential":
                    return agent.SetUNCCredential(Read<SetUNCCredentialRequest>(payload));
                case "Get-CriticalUpdateNumber":
                    return agent.GetCriticalUpdateNumber(Read<CriticalUpdateRequest>(payload)).GetAwaiter().GetResult();
                case "Get-UpdateSchedule":
                    return agent.SystemUpdate_GetUpdateSchedule(Read<ScheduleFilter>(payload).FilterType);
                case "Set-UpdateSchedule":
                    return agent.SystemUpdate_SetUpdateSchedule(Read<SetScheduleRequest>(payload));
                case "Get-UpdateParameters":
                    return agent.GetUpdateParameters();
                case "Get-UpdateHistory":
                    return agent.GetUpdateHistory();
                case "Get-MostRecentUpdateInfo":
                    return agent.GetMostRecentUpdateInfo();
                case "Do-ExitWindows":
                    return agent.DoExitWindows(Read<ExitWindowsRequest>(payload));
                case ContractConstants.Get.CommandNameSetIgnoredUpdates:
                    return agent.SetIgnoredUpdates(Read<SetIgnoredUpdateRequest>(payload));
                case ContractConstants.Get.CommandNameGetIgnoredUpdates:
                    return agent.GetIgnoredUpdates();
                case ContractConstants.Get.CommandNameDoUnloadPlugin:
                    return agent.UnloadAddin(true);
                case ContractConstants.Get.CommandNameDeleteHisotryItems:
                    return agent.DeleteUpdateHistoryItems(Read<History.DeleteHistoryItemsRequest>(payload));
                case ContractConstants.Get.CommandNameInsertHistoryItems:
                    return agent.InsertUpdateHistoryItems(Read<History.InsertHistoryItemsRequest>(payload));
                case "Get-FreeDiskSpace":
                    return agent.GetFreeDiskSpace(progress).GetAwaiter().GetResult();
                case "Get-GroupPolicyInfo":
                    return agent.SystemUpdate_GetGroupPolicyInfo(Read<GroupPolicyInfoRequest>(payload));
                case "Do-RollbackUpdate":
                    return agent.SystemUpdate_DoRollbackUpdate(Read<RollbackUpdateRequest>(payload));
                case "Get-DockInfo":
                    return agent.GetDockInfo(payload);
                default:
                    throw new NotSupportedException("CommandNotSupported: " + req.Command);
            }
        }

        private static T Read<T>(string payload) => JsonConvert.DeserializeObject<T>(payload);

        /// <summary>
        /// Payload of Get-UpdateSchedule.
        /// </summary>
        private class ScheduleFilter
        {
            public ScheduleUpdateFilterType FilterType { get; set; }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            if (eventArgs?.TaskName == null)
            {
                return;
            }
            EventHubH.Instance.PostMessage(new ScheduleSubscriptionMessageRecord { EventArgsID = Guid.NewGuid(), ScheduleTask = eventArgs.TaskName }, eventArgs.TaskName);
            _agent.Value.OnScheduleEvent(eventArgs.TaskName).GetAwaiter().GetResult();
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs?.Trigger == SessionChangeTrigger.SessionLogon)
            {
                _agent.Value.OnUserLoginEvent().GetAwaiter().GetResult();
            }
        }
    }
}
