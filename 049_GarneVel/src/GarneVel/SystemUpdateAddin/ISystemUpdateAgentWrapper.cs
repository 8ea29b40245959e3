using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.Entities;
using Evritra.VantageService.Utilities.EventHub.Publishers;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.RpcClients;

using Microsoft.Win32;

using GarneVel.SystemUpdateAddin.Cmd;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.GeneralService;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using GarneVel.SystemUpdateAddin.Utilities.NativeMessageProtocol;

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
using Rendavan.BusinessLogic.Helpers;
using Rendavan.BusinessLogic.InstallerDownloadAndExecute;
using Rendavan.BusinessLogic.ProductSearch;
using Rendavan.Common.SearchUpdates.WorkerThread;
using Rendavan.Configuration;
using Rendavan.Environment;
using Rendavan.GlobalLockers;
using Rendavan.InitialDialogLogic;
using Rendavan.Logic.ProgressThread;
using Rendavan.Logic.SearchProcess;
using Rendavan.Report;
using Rendavan.Reporting;
using Rendavan.Threading;
using Rendavan.UpdateHistory;
using Rendavan.Utils;

using static Rendavan.GlobalLockers.GlobalLock;
using static Rendavan.Reporting.FinishedStatus;

namespace GarneVel.SystemUpdateAddin
{
    public interface ISystemUpdateAgentWrapper
    {
        DockInfoResponse GetDockInfo(string payload = "");

        Task<UpdateInformationResponse> SystemUpdate_GetAvailableUpdates(UpdateInformationRequest requestXml,
            Action<Response> intermediateResponseFunction, bool forDockFirmware = false);

        Task<Tuple<DownloadAndInstallResponse, ThreadStatus>> SystemUpdate_DownloadAndInstallUpdates(
            DownloadAndInstallRequest requestXml, uint sessionId, string clientId,
            Action<Response> intermediateResponseFunction);

        Task SearchAndDownloadInstallUpdates(Telrevex.Util.Enum.ExecuteType executeType, string DockId);

        void Set_IsInstancesRunning(bool isInstancesRunning);

        bool Get_IsInstancesRunning();

        void CancelKeepAlive();

        Task CheckUpdateTasklist();

        void RemoveInstalledLastTimePackage(UpdateInformationResponse result,
            Dictionary<string, DetailedUpdateHistory> history);
    }
}
