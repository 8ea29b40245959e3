/*
 * Contract for the update agent: read dock information, list available updates, download and
 * install them, run a combined search-and-install pass, and keep a running-instances flag.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

using Microsoft.Win32;

using GarneVel.SystemUpdateAddin.Cmd;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.GeneralService;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

using Newtonsoft.Json;

using SUMessageBox;

using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Environment;
using static Rendavan.Logic.ProgressThread;
using Rendavan.UpdateHistory;


namespace GarneVel.SystemUpdateAddin
{
    public interface ISystemUpdateAgentWrapper
    {
        DockInfoResponse GetDockInfo(string payload = "");

        /// <summary>
        /// The Action&lt;Response&gt; callback receives intermediate responses while the task runs;
        /// forDockFirmware defaults to false.
        /// </summary>
        Task<UpdateInformationResponse> SystemUpdate_GetAvailableUpdates(UpdateInformationRequest requestXml,
            Action<Response> intermediateResponseFunction, bool forDockFirmware = false);

        /// <summary>
        /// The result pairs the final response with a ThreadStatus; sessionId and clientId identify
        /// the requesting caller.
        /// </summary>
        Task<Tuple<DownloadAndInstallResponse, ThreadStatus>> SystemUpdate_DownloadAndInstallUpdates(
            DownloadAndInstallRequest requestXml, uint sessionId, string clientId,
            Action<Response> intermediateResponseFunction);

        Task SearchAndDownloadInstallUpdates(Telrevex.Util.Enum.ExecuteType executeType, string DockId);

        /// <summary>
        /// Set and Get form a pair over one flag.
        /// </summary>
        void Set_IsInstancesRunning(bool isInstancesRunning);

        bool Get_IsInstancesRunning();

        void CancelKeepAlive();

        Task CheckUpdateTasklist();

        void RemoveInstalledLastTimePackage(UpdateInformationResponse result,
            Dictionary<string, DetailedUpdateHistory> history);
    }
}
