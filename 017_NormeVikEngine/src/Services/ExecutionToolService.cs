/*
 * Polls the thermal tool through the LDE API in a loop until cancelled. Each round tags every
 * device reading with an alert level from hypothesis thresholds and reports the round as JSON
 * through an optional progress callback. One static cancellation source is shared by all
 * instances: DoExecutionThermalTool creates it when absent or already cancelled, and both
 * CancelThermalTool and a user sign-out event cancel it, which ends the loop during its wait. The
 * method returns the JSON of the last response it obtained.
 */
namespace NormeVik.Engine.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::NormeVik.Core.DataTypes;
    using global::NormeVik.Core.DataTypes.ThermalTool;
    using global::NormeVik.Core.Enums;
    using global::NormeVik.Core.Factories;
    using global::NormeVik.Engine.Interfaces;
    using global::NormeVik.LdeApi.LdeApiManager;
    using global::NormeVik.LdeApi.Manager.Interfaces;
    using global::Evritra.VantageService.Utilities.Contract;
    using Newtonsoft.Json;

    /// <summary>
    /// Get item to scan service.
    /// </summary>
    public class ExecutionToolService
    {
        /// <summary>
        /// Static so a cancel from any instance, or from the static sign-out handler, reaches the
        /// running loop; a call started while a loop is still live reuses the same source, so one
        /// cancel stops both.
        /// </summary>
        private static CancellationTokenSource _currentExecutionCTS;
        private readonly ILdeApiManager _ldeApiManager;
        private readonly IHypothesisService _hypothesisService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionToolService"/> class.
        /// </summary>
        /// <param name="ldeApiManager">Iterface of the LDE API.</param>
        /// <param name="hypothesisService">Interface of the hypothesis service.</param>
        public ExecutionToolService(ILdeApiManager ldeApiManager = null, IHypothesisService hypothesisService = null)
        {
            // Without injected dependencies, the shared LDE API manager instance and a new
            // hypothesis service are used.
            _ldeApiManager = ldeApiManager ?? LdeApiManager.GetInstance();
            _hypothesisService = hypothesisService ?? new HypothesisService();
        }

        /// <summary>
        /// Do the exection tool.
        /// </summary>
        /// <param name="request">Parameters that it will send.</param>
        /// <param name="progressCallback">Callback to report progress.</param>
        /// <returns>Data of the tool.</returns>
        public async Task<string> DoExecutionThermalTool(DoThermalToolRequest request, Action<Response> progressCallback = null)
        {
            LoggerFactory.Info<ExecutionToolService>($"[Start] DoExecutionTool", nameof(DoExecutionThermalTool));
            LoggerFactory.Trace<ExecutionToolService>($"[Parameters] DoExecutionTool: {request}", nameof(DoExecutionThermalTool));
            // A cancelled source cannot be reset, so a new one is made here; otherwise the
            // existing live one is reused.
            if (_currentExecutionCTS == null || _currentExecutionCTS.IsCancellationRequested)
            {
                LoggerFactory.Info<ExecutionToolService>("[Info] DoExecutionTool: Creating new CancellationTokenSource", nameof(DoExecutionThermalTool));
                _currentExecutionCTS = new CancellationTokenSource();
            }

            var cancellationToken = _currentExecutionCTS.Token;
            string result = null;
            DoThermalToolResponse toolResponse = null;

            try
            {
                using var systemInUseNotifier = new SystemInUseNotifier();
                // Signing out the user cancels the shared source; the handler is detached in the
                // finally below, before the notifier is disposed at the end of the enclosing
                // block.
                systemInUseNotifier.OnUserSignout += Cancel;

                try
                {
                    // The token is checked only between rounds; a cancel that arrives during the
                    // API call lets that round finish, and then the delay throws at once.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            LoggerFactory.Info<ExecutionToolService>("[Info] DoExecutionTool: Executing thermal tool", nameof(DoExecutionThermalTool));
                            toolResponse = await _ldeApiManager.DoExecutionThermalTool(request).ConfigureAwait(false);

                            // Alert levels are written into the response's device objects before
                            // serialization, so the JSON carries them.
                            SetThermalToolAlert(toolResponse, request);

                            result = toolResponse?.ToJson();

                            progressCallback?.Invoke(new () { Payload = result });

                            LoggerFactory.Info<ExecutionToolService>("[Info] DoExecutionTool: Waiting for next execution", nameof(DoExecutionThermalTool));
                            // ExecutionTime is read as seconds between rounds; cancellation makes
                            // this delay throw OperationCanceledException, the normal way out of
                            // the loop.
                            await Task.Delay(TimeSpan.FromSeconds(request.ExecutionTime), cancellationToken).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException ex)
                        {
                            LoggerFactory.Error<ExecutionToolService>($"[Cancelled] DoExecutionTool: Operation cancelled. {ex}", nameof(DoExecutionThermalTool));
                            break;
                        }
                    }
                }
                finally
                {
                    LoggerFactory.Info<ExecutionToolService>("[Info] DoExecutionTool: Cancellation requested, exiting loop", nameof(DoExecutionThermalTool));
                    systemInUseNotifier.OnUserSignout -= Cancel;
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<ExecutionToolService>("[Exception] DoExecutionTool:", e, nameof(DoExecutionThermalTool));
                // Any other exception from a round ends polling; the result becomes the JSON of
                // the last response, or of an empty response if none arrived.
                result = (toolResponse ?? new ()).ToJson();
            }
            finally
            {
                LoggerFactory.Trace<ExecutionToolService>($"[Final Response] DoExecutionTool: {result}", nameof(DoExecutionThermalTool));
                LoggerFactory.Info<ExecutionToolService>($"[End] DoExecutionTool", nameof(DoExecutionThermalTool));
            }

            return result;
        }

        private void SetThermalToolAlert(DoThermalToolResponse result, DoThermalToolRequest request)
        {
            LoggerFactory.Info<ExecutionToolService>("Start", nameof(SetThermalToolAlert));
            LoggerFactory.Trace<ExecutionToolService>("request:" + JsonConvert.SerializeObject(request) + ", result:" + JsonConvert.SerializeObject(result), nameof(SetThermalToolAlert));
            try
            {
                // Thresholds are derived from the requested modules and matched to response
                // modules by name, with the first match winning.
                List<ThermalToolTemperatureThresholdsResponse> thermalToolThresholds = _hypothesisService.ThermalToolThresholdsFromHypothesis(request.Modules);
                LoggerFactory.Trace<ExecutionToolService>("thermalToolThresholds: " + JsonConvert.SerializeObject(thermalToolThresholds), nameof(SetThermalToolAlert));

                foreach (ThermalToolResponse module in result.Modules)
                {
                    LoggerFactory.Trace<ExecutionToolService>("module: " + JsonConvert.SerializeObject(module), nameof(SetThermalToolAlert));

                    var threshold = thermalToolThresholds.FirstOrDefault(th => th.ModuleName == module.ModuleName);
                    foreach (DeviceThermalTool device in module.DevicesThermalTool)
                    {
                        // Each device starts as NoData and keeps it when no threshold applies or
                        // its temperature is not above the warning value. With Critical 95 and
                        // Warning 80, a reading of 97 gives Critical, 85 gives Warning and 70
                        // stays NoData. With Critical 0 and Warning 80, a reading of 120 gives
                        // Warning, because the critical check needs a positive limit.
                        device.AlertType = AlertTypesEnums.NoData;

                        // Both limits at zero or below count as no thresholds.
                        if (threshold == null || (threshold.Critical <= 0 && threshold.Warning <= 0))
                        {
                            LoggerFactory.Trace<ExecutionToolService>("No thresholds found for module: " + module.ModuleName + ", device: " + device.DeviceId, nameof(SetThermalToolAlert));
                        }
                        else if (threshold.Critical > 0 && device.TemperatureCelsius > threshold.Critical)
                        {
                            device.AlertType = AlertTypesEnums.Critical;
                        }
                        else if (device.TemperatureCelsius > threshold.Warning)
                        {
                            device.AlertType = AlertTypesEnums.Warning;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here, such as a null response with no modules to walk, are logged and
                // swallowed so the polling loop goes on.
                LoggerFactory.Error<ExecutionToolService>("An error occurred:", e, nameof(SetThermalToolAlert));
            }
            finally
            {
                LoggerFactory.Info<ExecutionToolService>("End", nameof(SetThermalToolAlert));
            }
        }

        /// <summary>
        /// Cancel thermal tool execution.
        /// </summary>
        /// <returns>Return true .</returns>
        public bool CancelThermalTool()
        {
            LoggerFactory.Info<ExecutionToolService>($"[Start] CancelThermalTool", nameof(CancelThermalTool));
            bool success = false;
            try
            {
                // Returns true only when a live source was found and cancelled; a second call, or
                // a call before any run, returns false.
                if (_currentExecutionCTS != null && !_currentExecutionCTS.IsCancellationRequested)
                {
                    LoggerFactory.Info<ExecutionToolService>("Canceling current execution", nameof(CancelThermalTool));
                    _currentExecutionCTS.Cancel();
                    LoggerFactory.Info<ExecutionToolService>("Execution canceled successfully", nameof(CancelThermalTool));
                    success = true;
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ExecutionToolService>($"[Exception] CancelThermalTool", ex, nameof(CancelThermalTool));
                success = false;
            }
            finally
            {
                LoggerFactory.Info<ExecutionToolService>($"[End] CancelThermalTool", nameof(CancelThermalTool));
            }

            return success;
        }

        internal static void Cancel(object sender, EventArgs e)
        {
            LoggerFactory.Info<ExecutionToolService>("[Cancel] DoExecutionTool: User sign-out detected. Cancelling...", nameof(DoExecutionThermalTool));
            // Static handler for the sign-out event; it does nothing when no source has been
            // created yet.
            _currentExecutionCTS?.Cancel();
        }
    }
}
