/*
 * Forwards system update calls to a SystemUpdateAgent that it creates and holds, so callers work
 * through the ISystemUpdateAgentWrapper interface. Most methods pass their arguments straight
 * through. The rest fill the agent's remaining parameters with fixed values that callers cannot
 * choose.
 */
using GarneVel.SystemUpdateAddin.PayloadTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Rendavan.Logic.ProgressThread;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Telrevex.Util.Enum;
using Rendavan.UpdateHistory;

namespace GarneVel.SystemUpdateAddin
{
    public class SystemUpdateAgentWrapper : ISystemUpdateAgentWrapper
    {
        private readonly SystemUpdateAgent _systemUpdateAgent;

        #region public Methods
        public SystemUpdateAgentWrapper()
        {
            _systemUpdateAgent = new SystemUpdateAgent();
        }

        public DockInfoResponse GetDockInfo(string payload = "")
        {
            return _systemUpdateAgent.GetDockInfo(payload);
        }

        public Task SearchAndDownloadInstallUpdates(ExecuteType executeType, string DockId)
        {
            // Runs with the dock attach trigger type, and every other agent option is fixed here,
            // so callers choose only the execute type and the dock id.
            return _systemUpdateAgent.SearchAndDownloadInstallUpdates(executeType, DockId, false, null, null, null, false, SystemUpdateAgent.TriggerType.DockAttachEvent, true, false);
        }

        public Task<Tuple<DownloadAndInstallResponse, ThreadStatus>> SystemUpdate_DownloadAndInstallUpdates(DownloadAndInstallRequest requestXml, uint sessionId, string clientId, Action<Response> intermediateResponseFunction)
        {
            // The agent's last parameter is always passed as null.
            return _systemUpdateAgent.SystemUpdate_DownloadAndInstallUpdates(requestXml, sessionId, clientId, intermediateResponseFunction, null);
        }

        public Task<UpdateInformationResponse> SystemUpdate_GetAvailableUpdates(UpdateInformationRequest requestXml, Action<Response> intermediateResponseFunction, bool forDockFirmware = false)
        {
            // Always passes ExecuteType.Ondemand and true for both trailing flags, whatever the
            // caller's request holds.
            return _systemUpdateAgent.SystemUpdate_GetAvailableUpdates(requestXml, intermediateResponseFunction, ExecuteType.Ondemand, true, true);
        }

        public void Set_IsInstancesRunning(bool isInstancesRunning)
        {
            _systemUpdateAgent.Set_IsInstancesRunning(isInstancesRunning);
        }

        public bool Get_IsInstancesRunning()
        {
            return _systemUpdateAgent.Get_IsInstancesRunning();
        }

        public void CancelKeepAlive()
        {
            _systemUpdateAgent.CancelKeepAlive();
        }

        public Task CheckUpdateTasklist()
        {
            // Passes null as the agent's only argument.
            return _systemUpdateAgent.CheckUpdateTasklist(null);
        }

        public void RemoveInstalledLastTimePackage(UpdateInformationResponse result, Dictionary<string,DetailedUpdateHistory> history)
        {
            _systemUpdateAgent.RemoveInstalledLastTimePackage(result, history);
        }
        #endregion
    }
}
