/*
 * Tracks a thermal tool run per module and per device, and turns the run's results into a
 * response. ThermalToolRequestToModuleList checks the inputs and keeps only the requested modules
 * whose devices offer the thermal tool. CreateResponseAggregator then builds one queued entry for
 * each requested module id and each device of the matching module in the list it is given. As
 * results arrive, ResultToThermalToolResponseAggregator updates that same aggregator in place
 * according to the execution type. ToolStart has to come before ToolFinish for a device to get a
 * non-zero elapsed time, and AggregatorToThermalToolResponse copies the finished aggregator into
 * the response type.
 */
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.LdeApi.Mapper.Models;
using Evritra.LdeApi.Core;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExecutionTypes = Evritra.LdeApi.Core.Enums.ExecutionTypes;
using Module = Evritra.LdeApi.Core.Models.Module;

namespace NormeVik.LdeApi.Mapper.Mappers.ThermalTool
{
    /// <summary>
    /// Converts classes to other classes.
    /// </summary>
    public class ThermalToolMapper
    {
        #region private constants

        /// <summary>
        /// JSON keys looked up in ToolProgress messages by UpdateDeviceResults. The string switch
        /// compares them case-sensitively, so "TemperatureCelsius" would fall to the
        /// unsupported-key branch.
        /// </summary>
        private const string _temperatureCelsius = "temperatureCelsius"; 
        private const string _temperatureFahrenheit = "temperatureFahrenheit"; 
        private const string _deviceName = "deviceName"; 
        private const string _deviceId = "deviceId";
        private const string _rpm = "rpm";  
        /// <summary>
        /// The key UpdatePercentageComplete reads when the message is not a bare integer.
        /// </summary>
        private const string _percentageConst = "percentage";
        /// <summary>
        /// The keys UpdateElapsedTimeAndStatus reads from the ToolFinish message.
        /// </summary>
        private const string _timestampConst = "timestamp";
        private const string _descriptionConst = "description";

        #endregion

        #region public methods

        /// <summary>
        /// Create thermal tool response aggregator from thermal tool request.
        /// </summary>
        public DoThermalToolResponseAggregator CreateResponseAggregator(DoThermalToolRequest thermalToolRequest, List<Module> ldeApiModulesToExecute)
        {
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Trace<ThermalToolMapper>($"{nameof(thermalToolRequest)}:{JsonConvert.SerializeObject(thermalToolRequest)}", MethodBase.GetCurrentMethod().Name);

            // Yields one entry per requested id, in request order, so the request and its Modules
            // must be non-null. An id with no match in ldeApiModulesToExecute still gets an entry,
            // with a null name and no devices.
            var modules = thermalToolRequest.Modules.Select(moduleId => 
            {
                // If two modules share an id, the first one wins. A null list makes every module
                // lookup null.
                var ldeApiModule = ldeApiModulesToExecute?.FirstOrDefault(m => m.Id == moduleId);

                // Each device starts as Queued with zero readings and an empty elapsed time.
                // StartTimestamp is not set here, so ToolStart must fill it before ToolFinish can
                // compute a duration.
                var devices = ldeApiModule?.Devices?.Select(device => new DeviceThermalToolAggregator
                {
                    DeviceId = device.Id,
                    DeviceName = device.Name,
                    Status = TestResultType.Queued,
                    PercentageComplete = 0,
                    TemperatureCelsius = 0,
                    TemperatureFahrenheit = 0,
                    ElapsedTime = string.Empty
                }).ToList() ?? new List<DeviceThermalToolAggregator>();

                return new ThermalToolResponseAggregator
                {
                    ModuleId = moduleId,
                    ModuleName = ldeApiModule?.Name,
                    DevicesThermalToolAggregator = devices
                };
            }).ToList();

            DoThermalToolResponseAggregator aggregator = new DoThermalToolResponseAggregator
            {
                Modules = modules
            };
            
            LoggerFactory.Debug<ThermalToolMapper>($"Returned with {nameof(DoThermalToolResponseAggregator)}:" + JsonConvert.SerializeObject(aggregator), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);

            return aggregator;
        }

        /// <summary>
        /// Convert DoThermalToolRequest to Module.
        /// </summary>
        public List<Module> ThermalToolRequestToModuleList(DoThermalToolRequest thermalToolRequest, List<Module> modules)
        {
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Trace<ThermalToolMapper>($"{nameof(thermalToolRequest)}:{JsonConvert.SerializeObject(thermalToolRequest)}, {nameof(modules)}:{JsonConvert.SerializeObject(modules)}", MethodBase.GetCurrentMethod().Name);

            // Modules are checked before the request, so a call with both empty reports the
            // modules message.
            if (modules == null || !modules.Any())
            {
                throw new ArgumentException("modules can't be empty. Load the modules first.");
            }

            if(thermalToolRequest == null || thermalToolRequest.Modules == null || !thermalToolRequest.Modules.Any())
            {
                throw new ArgumentException("Modules can't be empty.");
            }

            // Output follows the order of the loaded modules, not the request. Duplicate ids in
            // the loaded list are all kept.
            List<Module> ldeApiModulesToExecute = modules
                .Where(module => thermalToolRequest.Modules.Contains(module.Id))
                .Select(module => 
                {
                    // Only devices offering the thermal tool are kept, and each copy carries only
                    // that tool. A null device entry is skipped.
                    List<Device> devicesWithThermalTool = module.Devices
                        .Where(device => device?.Tools.Any(tool => tool.Id == MapperConstants.THERMAL_TOOL_ID) == true)
                        .Select(device => new Device(device.Id, device.Name, device.Tests.ToList(), device.Tools.Where(tool => tool.Id == MapperConstants.THERMAL_TOOL_ID).ToList(), null, null))
                        .ToList();

                    // Modules left with no thermal-capable device become null and are filtered out
                    // next. Example: request [A, B] where only A has such a device returns [A];
                    // CreateResponseAggregator then gives B a null name and no devices.
                    return devicesWithThermalTool.Any() ? new Module(module.Id, module.Name, devicesWithThermalTool) : null;
                })
                .Where(m => m != null)
                .ToList();
            
            LoggerFactory.Debug<ThermalToolMapper>($"Returned with list of modules:" + JsonConvert.SerializeObject(ldeApiModulesToExecute), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
           
            return ldeApiModulesToExecute;
        }

        /// <summary>
        /// Convert DoThermalToolResponseAggregator to DoThermalToolResponse.
        /// </summary>
        public DoThermalToolResponse AggregatorToThermalToolResponse(DoThermalToolResponseAggregator aggregator)
        {
            // Copies by serializing to JSON and reading it back, so properties are matched by
            // their JSON names. A property present only on the aggregator is not carried across,
            // and one present only on the response stays at its default.
            return JsonConvert.DeserializeObject<DoThermalToolResponse>(JsonConvert.SerializeObject(aggregator));
        }

        /// <summary>
        /// Convert Result to ThermalToolResponseAggregator.
        /// </summary>
        public void ResultToThermalToolResponseAggregator(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            // Any exception from the handlers below is logged and rethrown, including the
            // ArgumentException for an unknown type. The End entry is written in finally either
            // way.
            try
            {
                LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
                LoggerFactory.Trace<ThermalToolMapper>($"{nameof(aggregator)}: {JsonConvert.SerializeObject(aggregator)}, {nameof(ldeApiResult)}: {JsonConvert.SerializeObject(ldeApiResult)}", MethodBase.GetCurrentMethod().Name);

                // Each execution type updates a different part of the aggregator. The three group
                // and execution start types only log a warning and change nothing.
                switch (ldeApiResult.Execution)
                {
                    case ExecutionTypes.ToolGroupStart:
                        LoggerFactory.Warn<ThermalToolMapper>("ToolGroupStart execution type is not applicable for Thermal Tool.", MethodBase.GetCurrentMethod().Name);
                        break;
                    case ExecutionTypes.ExecutionStart:
                        LoggerFactory.Warn<ThermalToolMapper>("ExecutionStart execution type is not applicable for Thermal Tool.", MethodBase.GetCurrentMethod().Name);
                        break;
                    case ExecutionTypes.ToolGroupFinish:
                        LoggerFactory.Warn<ThermalToolMapper>("ToolGroupFinish execution type is not applicable for Thermal Tool.", MethodBase.GetCurrentMethod().Name);
                        break;
                    // Records the device's start time, which ToolFinish later subtracts to get the
                    // elapsed time.
                    case ExecutionTypes.ToolStart:
                        UpdateStartTimestamp(aggregator, ldeApiResult);
                        break;
                    case ExecutionTypes.ToolProgress:
                        UpdateDeviceResults(aggregator, ldeApiResult);
                        break;
                    case ExecutionTypes.ToolPercentageComplete:
                        UpdatePercentageComplete(aggregator, ldeApiResult);
                        break;
                    case ExecutionTypes.ToolFinish:
                        UpdateElapsedTimeAndStatus(aggregator, ldeApiResult);
                        break;
                    // Stored once on the aggregator, not per device, as the raw message text.
                    case ExecutionTypes.ExecutionFinish:
                        UpdateFinalResultCode(aggregator, ldeApiResult);
                        break;
                    // Values outside the handled set throw, and the catch below rethrows after
                    // logging.
                    default:
                        LoggerFactory.Warn<ThermalToolMapper>($"The '{ldeApiResult.Execution}' execution type is not supported.", MethodBase.GetCurrentMethod().Name);
                        throw new ArgumentException($"Invalid execution type in {nameof(ldeApiResult)}: {ldeApiResult.Execution}");
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<ThermalToolMapper>("Exception", e, MethodBase.GetCurrentMethod().Name);
                throw;
            }
            finally
            {
                LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Updates the final result code in the aggregator.
        /// </summary>
        private void UpdateFinalResultCode(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            // Overwrites any earlier value, so the last ExecutionFinish message is the one kept.
            aggregator.FinalResultCode = ldeApiResult.Message;
        }

        /// <summary>
        /// Updates the start timestamp of the device in aggregator.
        /// </summary>
        private void UpdateStartTimestamp(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Trace<ThermalToolMapper>($"{nameof(aggregator)}:{JsonConvert.SerializeObject(aggregator)}, {nameof(ldeApiResult)}:{JsonConvert.SerializeObject(ldeApiResult)}", MethodBase.GetCurrentMethod().Name);

            // The timestamp is parsed before the device is looked up. An unparsable message
            // therefore throws FormatException even when the device is unknown, and that exception
            // reaches the caller.
            DateTime startTimestamp = ParseTimestamp(ldeApiResult.Message, ldeApiResult);
            // A result whose module or device id matches nothing is ignored silently. When ids
            // repeat, the first match is updated.
            var device = aggregator.Modules?.FirstOrDefault(m => m.ModuleId == ldeApiResult.ModuleId)
                              ?.DevicesThermalToolAggregator?.FirstOrDefault(d => d.DeviceId == ldeApiResult.DeviceId);
            if (device != null)
            {
                device.StartTimestamp = startTimestamp;
            }
            LoggerFactory.Trace<ThermalToolMapper>($"Aggregator after update: {nameof(aggregator)}: {JsonConvert.SerializeObject(aggregator)}", MethodBase.GetCurrentMethod().Name);

            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Updates the temperature sensor results for a test execution.
        /// </summary>
        private void UpdateDeviceResults(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Trace<ThermalToolMapper>($"{nameof(aggregator)}:{JsonConvert.SerializeObject(aggregator)}, {nameof(ldeApiResult)}:{JsonConvert.SerializeObject(ldeApiResult)}", MethodBase.GetCurrentMethod().Name);

            // Results for unknown devices are dropped before the message is parsed.
            DeviceThermalToolAggregator deviceAggregator = FindDeviceAggregator(aggregator, ldeApiResult);
            if (deviceAggregator == null) { return; }

            try
            {
                // Expects a JSON object. Only the keys present are applied; the others keep their
                // values. Example: {"temperatureCelsius":45.6,"rpm":1200} sets TemperatureCelsius
                // to 46, because Convert.ToInt64 rounds a double, and sets Rpm to 1200.
                var parsedResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(ldeApiResult.Message);

                foreach (var resultData in parsedResult)
                {
                    // A null value leaves that field as it was instead of zeroing it.
                    if (resultData.Value == null) { continue; }

                    switch (resultData.Key)
                    {
                        case _temperatureCelsius:
                            // Only JsonException is caught below. A FormatException or
                            // OverflowException from Convert reaches the caller, and keys already
                            // applied from the same message stay applied.
                            deviceAggregator.TemperatureCelsius = Convert.ToInt64(resultData.Value);
                            break;
                        case _temperatureFahrenheit:
                            deviceAggregator.TemperatureFahrenheit = Convert.ToInt64(resultData.Value);
                            break;
                        case _deviceName:
                            deviceAggregator.DeviceName = resultData.Value.ToString();
                            break;
                        case _deviceId:
                            // Changing DeviceId also changes the key FindDeviceAggregator matches,
                            // so later results must carry the new id to reach this device.
                            deviceAggregator.DeviceId = resultData.Value.ToString();
                            break;
                        case _rpm:
                            deviceAggregator.Rpm = Convert.ToInt64(resultData.Value);
                            break;
                        default:
                            // Unknown keys are logged and skipped, and the remaining keys are
                            // still processed.
                            LoggerFactory.Warn<ThermalToolMapper>($"The '{resultData.Key}' key is not supported.", MethodBase.GetCurrentMethod().Name);
                            break;
                    }
                }
            }
            catch (JsonException e)
            {
                // Malformed JSON is logged and swallowed, so no field changes and the caller sees
                // no error.
                LoggerFactory.Error<ThermalToolMapper>($"Error processing thermal tool result: {ldeApiResult.Message}", e, MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                LoggerFactory.Trace<ThermalToolMapper>($"Aggregator after update: {nameof(aggregator)}: {JsonConvert.SerializeObject(aggregator)}", MethodBase.GetCurrentMethod().Name);

                LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Updates the percentage completion of the device in the aggregator.
        /// </summary>
        /// <param name="aggregator">The aggregator object that holds the module responses.</param>
        /// <param name="ldeApiResult">The result containing percentage completion information.</param>
        private void UpdatePercentageComplete(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            DeviceThermalToolAggregator deviceAggregator = FindDeviceAggregator(aggregator, ldeApiResult);
            if (deviceAggregator == null) { return; }

            try
            {
                // A bare integer such as "75" is accepted first and the JSON path is skipped. The
                // value is not checked against any range.
                if (int.TryParse(ldeApiResult.Message, out int percentageFallback))
                {
                    deviceAggregator.PercentageComplete = percentageFallback;
                    return;
                }

                // The fallback form is an object such as {"percentage":75.5}, which
                // Convert.ToInt32 rounds to 76.
                var parsedResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(ldeApiResult.Message);

                if (parsedResult.ContainsKey(_percentageConst))
                {
                    deviceAggregator.PercentageComplete = Convert.ToInt32(parsedResult[_percentageConst]);
                }
                else
                {
                    // This ArgumentException is not a JsonException, so it reaches the caller
                    // rather than being logged here. The finally still writes the End entry.
                    throw new ArgumentException($"Invalid percentage format: {ldeApiResult.Message}");
                }
            }
            catch (JsonException e)
            {
                // Only malformed JSON is swallowed, and PercentageComplete keeps its previous
                // value.
                LoggerFactory.Error<ThermalToolMapper>($"Failed to parse percentage message: {ldeApiResult.Message}", e, MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Updates the device in the aggregator with elapsed time and thermal tool status after parsing the result message.
        /// </summary>
        /// <param name="aggregator">Aggregator object that holds the device results.</param>
        /// <param name="ldeApiResult">Contains result message and metadata.</param>
        private void UpdateElapsedTimeAndStatus(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            // A result for an unknown device leaves everything unchanged and logs nothing.
            DeviceThermalToolAggregator deviceAggregator = FindDeviceAggregator(aggregator, ldeApiResult);
            if(deviceAggregator == null) { return; }

            // A missing or unparsable timestamp gives a zero elapsed time. Any other failure here
            // is logged and swallowed, so Status and ElapsedTime keep their previous values.
            try
            {
                var parsedMessage = JsonConvert.DeserializeObject<Dictionary<string, object>>(ldeApiResult.Message);

                // A missing timestamp is passed on as null, which makes ParseTimestamp throw. That
                // exception is caught where the timestamp is parsed.
                string timestampStr = parsedMessage.ContainsKey(_timestampConst) ? parsedMessage[_timestampConst]?.ToString() : null;
                // With no description the parse below fails, and the status becomes FAILED.
                string description = parsedMessage.ContainsKey(_descriptionConst) ? parsedMessage[_descriptionConst].ToString() : string.Empty;

                // DateTime.MinValue marks "no finish time". The check further down treats it the
                // same as a missing start time.
                DateTime dateTimestamp = DateTime.MinValue;
                try
                {
                    dateTimestamp = ParseTimestamp(timestampStr, ldeApiResult);
                }
                catch (FormatException e)
                {
                    LoggerFactory.Warn<ThermalToolMapper>(e.Message, MethodBase.GetCurrentMethod().Name);
                }

                // Matching ignores case, so "success" becomes SUCCESS. Any other unparsable text
                // counts as FAILED.
                if (!Enum.TryParse(description, true, out ToolResultsType codeStatus))
                {
                    codeStatus = ToolResultsType.FAILED;
                }

                // A duration is computed only when both times are known. Example: start 10:00:00
                // and finish 10:02:30 give 2 minutes 30 seconds, formatted with
                // MapperConstants.ELAPSED_TIME. If either time is missing, zero is formatted
                // instead.
                if (dateTimestamp > DateTime.MinValue && deviceAggregator.StartTimestamp > DateTime.MinValue)
                {
                    deviceAggregator.ElapsedTime = dateTimestamp.Subtract(deviceAggregator.StartTimestamp).ToString(MapperConstants.ELAPSED_TIME);
                }
                else
                {
                    deviceAggregator.ElapsedTime = TimeSpan.Zero.ToString(MapperConstants.ELAPSED_TIME);
                }

                // Status is set after ElapsedTime, so a failure earlier in this block leaves both
                // at their previous values.
                deviceAggregator.Status = GetThermalToolStatus(codeStatus);
            }
            catch (JsonException e)
            {
                LoggerFactory.Error<ThermalToolMapper>($"Failed to deserialize JSON message: {ldeApiResult.Message}", e, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ThermalToolMapper>($"Unexpected error processing timestamp: {ldeApiResult.Message}", ex, MethodBase.GetCurrentMethod().Name);
            }

            // Runs after any swallowed failure too, and logs the device's state as it stands.
            LoggerFactory.Trace<ThermalToolMapper>($"Aggregator after update: device: {JsonConvert.SerializeObject(deviceAggregator)}", MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Returns thermal tool status for a given tool result.
        /// </summary>
        private TestResultType GetThermalToolStatus(ToolResultsType codeStatus)
        {
            // The table is rebuilt on every call. Five tool results have a mapping, and any other
            // value falls through to Warn.
            var thermalToolStatusMapping = new Dictionary<ToolResultsType, TestResultType>
            {
                { ToolResultsType.SUCCESS, TestResultType.Pass },
                { ToolResultsType.FAILED, TestResultType.Fail },
                { ToolResultsType.HARDWARE_FAIL, TestResultType.Error },
                { ToolResultsType.PASSED_WITH_WARNING, TestResultType.Warn },
                { ToolResultsType.ABORTED, TestResultType.Abort }

            };

            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.Start.ToString(), MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Trace<ThermalToolMapper>($"{nameof(codeStatus)}: {codeStatus}", MethodBase.GetCurrentMethod().Name);

            // Only a value outside these five reaches the Warn fallback, because unparsable
            // descriptions were already turned into FAILED.
            if (thermalToolStatusMapping.ContainsKey(codeStatus))
            {
                TestResultType status = thermalToolStatusMapping[codeStatus];
                LoggerFactory.Debug<ThermalToolMapper>($"Returned with status: {status}", MethodBase.GetCurrentMethod().Name);
                return status;
            }

            LoggerFactory.Debug<ThermalToolMapper>($"Returned with status: {TestResultType.Warn}", MethodBase.GetCurrentMethod().Name);
            LoggerFactory.Info<ThermalToolMapper>(PublicApiStatus.End.ToString(), MethodBase.GetCurrentMethod().Name);
            return TestResultType.Warn;
        }

        /// <summary>
        /// Finds device using moduleId and deviceId.
        /// </summary>
        private DeviceThermalToolAggregator FindDeviceAggregator(DoThermalToolResponseAggregator aggregator, Result ldeApiResult)
        {
            // A null aggregator or result returns null, and every caller treats null as "ignore
            // this result".
            if (aggregator == null || ldeApiResult == null)
            {
                LoggerFactory.Warn<ThermalToolMapper>("Null or missing device/result for progress update", MethodBase.GetCurrentMethod().Name);
                return null;
            }

            // Matches by module id first and then by device id within that module. Either match
            // can be missing, and a null result is returned in that case.
            return aggregator.Modules
                ?.FirstOrDefault(m => m.ModuleId == ldeApiResult.ModuleId)
                ?.DevicesThermalToolAggregator
                ?.FirstOrDefault(d => d.DeviceId == ldeApiResult.DeviceId);
        }

        /// <summary>
        /// Parses timestamp using RFC 2822 format.
        /// </summary>
        private DateTime ParseTimestamp(string timestampStr, Result ldeApiResult)
        {
            // The string must match MapperConstants.RFC_2822_DATE_FORMAT exactly under the
            // invariant culture. A null string simply fails to parse and goes to the throw below.
            if(DateTime.TryParseExact(timestampStr, MapperConstants.RFC_2822_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTimestamp))
            {
                return dateTimestamp;
            }

            // The message names the module, device and test so that a failed parse can be traced
            // back to its source.
            string message = $"Couldn't parse date: Module {ldeApiResult.ModuleId} - Device: {ldeApiResult.DeviceId} - Test: {ldeApiResult.TestId} - Value: {timestampStr}";
            throw new FormatException(message);
        }

        #endregion
    }
}
