using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.SystemUpdateAddin.Config;
using Newtonsoft.Json;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Logic;
using Telrevex.Util.Enum;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Members of the agent that its pieces call and that no piece holds.
    /// </summary>
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// One search for updates in the user's language, for the client the options name.
        /// </summary>
        private async Task<UpdateInformationResponse> SearchUpdates(ExecuteType executeType, Action<SystemUpdateOptions> option, AutoUpdateRequest autoUpdateRequest)
        {
            SystemUpdateOptions options = SystemUpdateOptions.ConfigOptionsOrDefault(new[] { option });
            LogUtil.Logger.Info($"SearchUpdates {executeType} for client {options.ClientId}, filtered: {autoUpdateRequest != null}");
            var request = new UpdateInformationRequest { Language = GetCurrentUserLanguage() };
            return await SystemUpdate_GetAvailableUpdates(request, null, executeType);
        }

        /// <summary>
        /// Names the service whose search gave the updates in the session's metrics.
        /// </summary>
        private void SetMetricForService(string service)
        {
            Rendavan.Util.MetricEventFactory.RepositoryType = service;
        }

        public Task<Tuple<DownloadAndInstallResponse, ProgressThread.ThreadStatus>> SystemUpdate_DownloadAndInstallUpdates(
            DownloadAndInstallRequest requestXml, uint sessionId, string clientId, Action<Response> intermediateResponseFunction, ConfirmOptions confirmOptions)
        {
            // The contract's UpdateItem[] (PackageID, action) form has its own handler.
            return requestXml?.UpdateItem != null
                ? DownloadAndInstallUpdates(requestXml, clientId, sessionId, intermediateResponseFunction, confirmOptions)
                : DownloadAndInstallUpdatesAndHandleResult(requestXml, sessionId, clientId, intermediateResponseFunction, true, confirmOptions);
        }

        /// <summary>
        /// Downloads and installs the listed updates of the last search through the engine,
        /// asking the user first when confirm options are given, and reports progress.
        /// </summary>
        public class DownloadAndInstallHandler
        {
            /// <summary>
            /// The agent that shows the confirmation; set when the add-in starts.
            /// </summary>
            public static SystemUpdateAgent Agent { get; set; }

            private readonly uint _sessionId;
            private readonly string _clientId;
            private readonly string _companyName;
            private string[] _requested = new string[0];
            private ProgressThread.ThreadStatus _threadStatus;

            public DownloadAndInstallHandler(string companyName)
                : this(ProcessUtilSession(), null, companyName)
            {
            }

            public DownloadAndInstallHandler(uint sessionId, string clientId, string companyName)
            {
                _sessionId = sessionId;
                _clientId = clientId;
                _companyName = companyName;
            }

            public bool IsForContract { get; set; }

            /// <summary>
            /// False: the updates are only downloaded.
            /// </summary>
            public bool DownloadAndInstall { get; set; } = true;

            /// <summary>
            /// With confirm options: true downloads first and asks before installing; false asks first.
            /// </summary>
            public bool DownloadBeforeConfirm { get; set; }

            public event Action<Response> OnIntermediateResponse;

            public async Task<ProgressThread.ThreadStatus> Handle(string[] updatelist, string subsetType = null, ConfirmOptions confirmOptions = null)
            {
                var updates = new Dictionary<string, Update>();
                var bundles = new Dictionary<Update, string>();
                PluginDataBase.Instance.GetPluginDataBase(ref updates, ref bundles);
                _requested = (updatelist ?? new string[0]).Where(updates.ContainsKey).ToArray();
                Update[] selected = _requested.Select(id => updates[id]).ToArray();
                bool downloadOnly = !DownloadAndInstall || string.Equals(subsetType, "DownloadOnly", StringComparison.OrdinalIgnoreCase);
                LogUtil.Logger.Info($"DownloadAndInstallHandler: {_requested.Length} updates, subset {subsetType}, client {_clientId}, company {_companyName}, contract {IsForContract}");

                string appName = Agent?.GetAppNameFromClientId(_clientId);
                UpateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDownloadAndInstall(selected, _sessionId, appName);
                Update[] install = downloadOnly ? new Update[0] : selected;
                Update[] download = downloadOnly ? selected : new Update[0];
                if (confirmOptions != null && Agent != null && !DownloadBeforeConfirm && !Agent.GetConfirmCallback(confirmOptions)(selected))
                {
                    _threadStatus = ProgressThread.ThreadStatus.Canceled;
                }
                else if (confirmOptions != null && Agent != null && DownloadBeforeConfirm)
                {
                    var result = await PluginController.Instance.DownloadAndInstallUpdatesWithConfirmation(install, download, OnProgress, Agent.GetConfirmCallback(confirmOptions));
                    _threadStatus = result.Item1;
                }
                else
                {
                    _threadStatus = await PluginController.Instance.DownLoadAndInstallUpdates(install, download, OnProgress);
                }
                return _threadStatus;
            }

            /// <summary>
            /// The result of each requested update as the task list holds it.
            /// </summary>
            public DownloadAndInstallResponse CreateResponseFromStatus()
            {
                UpdateStatusItem[] items = UpateTaskListDataBase.Instance.GetUpdateStatusList() ?? new UpdateStatusItem[0];
                Update[] details = PluginController.Instance.UpdateDetails() ?? new Update[0];
                bool canceled = _threadStatus == ProgressThread.ThreadStatus.Canceled || _threadStatus == ProgressThread.ThreadStatus.CancelSuccessful;
                return new DownloadAndInstallResponse
                {
                    Status = Convert.ToUInt32(canceled ? ProgressThread.ResultStatus.CANCEL : ProgressThread.ResultStatus.SUCCESS).ToString(),
                    RebootNeeded = UpateTaskListDataBase.Instance.GetRebootNeeded(),
                    UpdateResultItem = items.Where(i => _requested.Contains(i.PackageID)).Select(i => new ResultItem
                    {
                        PackageID = i.PackageID,
                        actionResult = UpateTaskListDataBase.GetStatusStringForResponse(i.Status),
                        InstallDate = new DateTime(details.Where(u => u.Id == i.PackageID && u.InstallDate > 0).Select(u => u.InstallDate).DefaultIfEmpty(DateTime.Now.Ticks).First()).ToString("s")
                    }).ToArray()
                };
            }

            private void OnProgress(DOWNLOAD_AND_INSTALL_PROGRESS_INFO info)
            {
                OnIntermediateResponse?.Invoke(new Response
                {
                    Type = ResponseType.Immediate,
                    ErrorDesc = "Succeed",
                    Payload = JsonConvert.SerializeObject(info)
                });
            }

            private static uint ProcessUtilSession() => Evritra.VantageService.Utilities.ProcessUtil.ProcessLauncher.GetLoggedInUserSessionId();
        }
    }
}
