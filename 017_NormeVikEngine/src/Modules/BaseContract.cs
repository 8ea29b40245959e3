using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Modules;
using NormeVik.Core.Services;
using NormeVik.Engine.Services;
using NormeVik.Engine.Utils;
using NormeVik.LdeApi.Manager.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NormeVik.Engine.Modules
{
    /// <summary>
    /// The legacy HardwareScan contract: one shared instance that runs scans and bad-sector
    /// recovery through the LDE API manager and keeps the last final scan response for Get-Status.
    /// </summary>
    public sealed class BaseContract : IBaseContract
    {
        private static readonly Lazy<BaseContract> _instance = new Lazy<BaseContract>(() =>
            new BaseContract(LdeApi.LdeApiManager.LdeApiManager.GetInstance(), new VantageServiceSettingsUtils()));

        public static BaseContract Instance => _instance.Value;

        private readonly ILdeApiManager _ldeApiManager;
        private readonly IAddinSettingsManager _addinSettingsManager;
        private CancellationTokenSource _currentCancellationTokenSource = new CancellationTokenSource();
        private string _finalResponse;
        private bool _saveScanResultOnCancel;

        public BaseContract(ILdeApiManager ldeApiManager, IAddinSettingsManager addinSettingsManager)
        {
            _ldeApiManager = ldeApiManager;
            _addinSettingsManager = addinSettingsManager;
        }

        public string ContractName => ContractConstants.Get.GeneralContractName;

        public void ClearFinalResponse()
        {
            _finalResponse = null;
        }

        public void CreateCurrentCancellationTokenSource()
        {
            _currentCancellationTokenSource = new CancellationTokenSource();
            _saveScanResultOnCancel = false;
        }

        public async Task<string> GetStatus(string request)
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(GetStatus));
            try
            {
                var isRunning = await _ldeApiManager.LdeApiGetStatus();
                return new JObject
                {
                    { "ErrorCode", 0 },
                    { "Data", isRunning ? "RUNNING" : "READY" },
                    { "Response", _finalResponse == null ? null : JToken.Parse(_finalResponse) }
                }.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<BaseContract>("Exception", ex, nameof(GetStatus));
                return new JObject { { "ErrorCode", 10001 }, { "Data", "UNKNOWN" }, { "Response", null } }.ToString(Formatting.None);
            }
        }

        public Task<string> GetPreScanInformation(string request)
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(GetPreScanInformation));
            try
            {
                var modules = new JArray(AvailableModules.GetAvailableModules.Select(module => new JObject
                {
                    { "id", module.ModuleId },
                    { "contractName", module.ContractName },
                    { "preScanMessages", JArray.FromObject(module.PreScanMessages) }
                }));
                return Task.FromResult(new JObject { { "ErrorCode", 0 }, { "Response", modules } }.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<BaseContract>("Exception", ex, nameof(GetPreScanInformation));
                return Task.FromResult(new JObject { { "ErrorCode", Constants.DefaultErrorCode }, { "Data", ex.Message }, { "Response", new JObject() } }.ToString(Formatting.None));
            }
        }

        public async Task<string> DoScan(string request, Action<Response> intermediateResponseFunction, CLIConfig cliConfig)
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(DoScan));
            LoggerFactory.Trace<BaseContract>($"CLI arguments:{cliConfig?.GenerateProcessArguments()}", nameof(DoScan));
            CreateCurrentCancellationTokenSource();
            ClearFinalResponse();
            var doScanRequest = JsonConvert.DeserializeObject<DoScanRequest>(request);
            var doScanResponse = await _ldeApiManager.LdeApiDoScan(doScanRequest, partialResponse =>
                intermediateResponseFunction?.Invoke(new Response
                {
                    Type = ResponseType.Progress,
                    Payload = JsonConvert.SerializeObject(partialResponse)
                }));
            _finalResponse = JsonConvert.SerializeObject(doScanResponse);
            SaveScanDate(!_currentCancellationTokenSource.IsCancellationRequested || _saveScanResultOnCancel);
            LoggerFactory.Info<BaseContract>("End", nameof(DoScan));
            return _finalResponse;
        }

        public string GetContractVersion()
        {
            return new JObject
            {
                { "ErrorCode", 0 },
                { "ErrorDescription", null },
                { "Data", ContractConstants.Get.ContractVersion }
            }.ToString(Formatting.None);
        }

        public string CancelScan(bool saveScanResult = false)
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(CancelScan));
            _saveScanResultOnCancel = saveScanResult;
            _currentCancellationTokenSource.Cancel();
            _ldeApiManager.LdeApiCancelScan();
            return new JObject { { "ErrorCode", 0 }, { "ErrorDescription", null } }.ToString(Formatting.None);
        }

        public Tuple<int, string> GetDevicesRecoverBadSectors()
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(GetDevicesRecoverBadSectors));
            try
            {
                var devices = _ldeApiManager.LdeApiGetDevicesRecoverBadSectors().GetAwaiter().GetResult();
                var udis = devices.CategoryInformation.SelectMany(category => category.Groups).Select(group => group.Udi).ToList();
                if (udis.Any())
                {
                    _addinSettingsManager.SetRBSDevicesSupported(string.Join(";", udis));
                }
                else
                {
                    _addinSettingsManager.ClearSavedRBSDevicesSupported();
                }
                return Tuple.Create(0, devices.ToJson());
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<BaseContract>("Exception", ex, nameof(GetDevicesRecoverBadSectors));
                return Tuple.Create(1, ex.Message);
            }
        }

        public async Task<string> DoRecoverBadSectors(string request, Action<Response> intermediateResponseFunction)
        {
            LoggerFactory.Info<BaseContract>("Start", nameof(DoRecoverBadSectors));
            var recoverBadSectorsRequest = JsonConvert.DeserializeObject<RecoverBadSectorsRequest>(request);
            var response = await StartRecoverBadSector(recoverBadSectorsRequest, partialResponse =>
                intermediateResponseFunction?.Invoke(new Response
                {
                    Type = ResponseType.Progress,
                    Payload = partialResponse.ToJson()
                }));
            return response.ToJson();
        }

        public Task<DoRecoverBadSectorsResponse> StartRecoverBadSector(RecoverBadSectorsRequest recoverBadSectorsRequest,
            Action<DoRecoverBadSectorsResponse> partialResponseFunction)
        {
            return _ldeApiManager.LdeApiDoRecoverBadSectors(recoverBadSectorsRequest, partialResponseFunction);
        }

        /// <summary>
        /// Stores the start time of the scan's log as the scan date; only a valid scan becomes the
        /// last scan read by GetPreviousResults and GetScanLog.
        /// </summary>
        private void SaveScanDate(bool isValidScan)
        {
            var startTime = _ldeApiManager.GetLastLogStartTime().GetAwaiter().GetResult();
            if (startTime == null)
            {
                LoggerFactory.Warn<BaseContract>("No scan log was found", nameof(SaveScanDate));
                return;
            }
            var scanDate = startTime.Value.ToString(MapperConstants.ISO_8601_DATE_FORMAT_WITHOUT_SEPARATOR, CultureInfo.InvariantCulture);
            _addinSettingsManager.SetScanDates(scanDate, isValidScan);
            if (isValidScan)
            {
                _addinSettingsManager.SetLastScanDate(scanDate);
            }
        }
    }
}
