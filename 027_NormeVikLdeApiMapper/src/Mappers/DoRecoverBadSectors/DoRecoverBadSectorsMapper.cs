/*
 * Builds and updates the progress record that a recover-bad-sectors run reports back to the
 * client. A request is first turned into an aggregator with one NotScanned entry at 0 percent per
 * requested device id. The same request also narrows the loaded modules to storage modules whose
 * devices keep only the recover tool. Each Result coming back from the LDE API is then routed by
 * its execution type to a private updater that changes the matching device entry in place. Order
 * matters: the start timestamp and the sector counts must already be recorded before the
 * completion message, because elapsed time and final status are computed from them. Finally the
 * aggregator is copied into the client response type through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Utils;
using NormeVik.LdeApi.Mapper.Models;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;

namespace NormeVik.LdeApi.Mapper.Mappers.DoRecoverBadSectors
{
    /// <summary>
    /// Mapper for the scanController call: doRecoverBadSectors
    /// </summary>
    public class DoRecoverBadSectorsMapper
    {

        /// <summary>
        /// Builds a response for the client.
        /// </summary>
        /// 
        /// <param name="doRecoverBadSectorsResponseAggregator">
        /// contains the response result of LDE API.
        /// </param>
        /// 
        /// <returns>
        /// the response for the client.
        /// </returns>
        public DoRecoverBadSectorsResponse MappingAggregatorToDoRecoverBadSectorsResponse(DoRecoverBadSectorsResponseAggregator doRecoverBadSectorsResponseAggregator)
        {
            // The copy is made by serializing the aggregator and deserializing the text as the
            // response type, so values carry over only where the JSON property names match; any
            // response property with no counterpart keeps its default. A null aggregator
            // serializes to the JSON literal null, which deserializes back to a null response.
            return JsonConvert.DeserializeObject<DoRecoverBadSectorsResponse>(JsonConvert.SerializeObject(doRecoverBadSectorsResponseAggregator));
        }

        /// <summary>
        /// Maps the request to a aggregator object.
        /// </summary>
        /// 
        /// <param name="recoverBadSectorsRequest">a scanRequest object with the devices to be tested</param>
        /// 
        /// <returns>Returns a DoRecoverBadSectorsResponseAggregator with the initial value</returns>
        public DoRecoverBadSectorsResponseAggregator RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator(RecoverBadSectorsRequest recoverBadSectorsRequest)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator");
            // The whole request is serialized into the trace log on every call, so large device
            // lists cost a full JSON pass even when tracing is off, unless the logger checks the
            // level first.
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("recoverBadSectorsRequest:" + JsonConvert.SerializeObject(recoverBadSectorsRequest), "RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator");
            // Each requested id becomes exactly one entry, in request order, with Status
            // NotScanned and PercentageComplete 0. An empty list gives an aggregator with no
            // devices. A duplicated id gives two entries, but the later lookup takes only the
            // first, so the second entry is never updated.
            var devices =
                recoverBadSectorsRequest
                    .Devices
                    .Select(deviceId =>
                        new RecoverBadSectorsResponseAggregator
                        {
                            DeviceId = deviceId,
                            Status = TestResultType.NotScanned,
                            PercentageComplete = 0
                        })
                    .ToList();
            
            // The caller keeps this object and passes it back to
            // ResultToRecoverBadSectorsResponseAggregator for each Result, which changes its
            // entries in place.
            var recoverBadSectorsResponseAggregator = new DoRecoverBadSectorsResponseAggregator { Devices = devices };
            LoggerFactory.Debug<DoRecoverBadSectorsMapper>("Returned with DoRecoverBadSectorsResponseAggregator:" + JsonConvert.SerializeObject(recoverBadSectorsResponseAggregator), "RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator");
            return recoverBadSectorsResponseAggregator;
        }

        /// <summary>
        /// Maps the request to a <see cref="Module"/> list that will be used on the LdeApi.
        /// </summary>
        /// 
        /// <param name="recoverBadSectorsRequest">the request to be mapped</param>
        /// <param name="modules">the list of modules that are already loaded</param>
        /// 
        /// <returns>A  <see cref="Module"/> list with the devices that will be used on the LdeApi</returns>
        /// 
        /// <exception cref="ArgumentException">
        /// if modules are null or empty.
        /// </exception>
        public List<Module> RecoverBadSectorsRequestToStorageModuleList(RecoverBadSectorsRequest recoverBadSectorsRequest, List<Module> modules)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "RecoverBadSectorsRequestToStorageModuleList");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("recoverBadSectorsRequest:" + JsonConvert.SerializeObject(recoverBadSectorsRequest) +
                                            ", modules:" + JsonConvert.SerializeObject(modules),
                                            "RecoverBadSectorsRequestToStorageModuleList");
            // A null list makes the null-conditional yield null, which the coalesce turns into
            // false, so a null list and an empty list both end in the same ArgumentException.
            var modulesExist = modules?.Any() ?? false;
            if (!modulesExist)
            {
                throw new ArgumentException("modules can't be empty. Load the modules first.");
            }
            // The filter is lazy and is only evaluated when ToList runs below. Name matching is
            // delegated to StringUtils.Equals, so its rules for case and null decide which modules
            // count as storage.
            var storageModules = modules.Where(module => StringUtils.Equals(module.Name, MapperConstants.STORAGE_MODULE_NAME));
            // Every storage module yields a new Module even if none of its devices were requested;
            // such a module comes back with an empty device list instead of being dropped.
            var mappedModule = storageModules
                .Select(module =>
                {
                    // Null device entries are skipped before their Id is read. A device is kept
                    // only when its Id appears in the request's device list, so ids that no
                    // storage module holds are silently left out of the result.
                    var devices = module.Devices
                        .Where(device => device != null && recoverBadSectorsRequest.Devices.Contains(device.Id));
                    var mappedDevice = devices
                        .Select(device =>
                        {
                            // Only tools whose Id equals the recover tool id survive. A requested
                            // device without that tool is still returned, with an empty tool list.
                            var tools = device.Tools.Where(tool => tool.Id == MapperConstants.RECOVER_BAD_SECTORS_TOOL_ID).ToList();
                            // A fresh Device is built from the source device's values with a new
                            // Tests list, so the loaded module objects are not changed by this
                            // method.
                            return new Device(device.Id, device.Name, device.Tests.ToList(), tools);
                        })
                        .ToList();
                    return new Module(module.Id, module.Name, mappedDevice);
                })
                .ToList();
            
            LoggerFactory.Debug<DoRecoverBadSectorsMapper>("Returned with list of modules:" + JsonConvert.SerializeObject(mappedModule), "RecoverBadSectorsRequestToStorageModuleList");
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "RecoverBadSectorsRequestToStorageModuleList");

            return mappedModule;
        }

        /// <summary>
        /// Sets the current status result to the aggregator.
        /// </summary>
        /// 
        /// <param name="aggregator">the aggregator to be updated.</param>
        /// <param name="ldeApiResult">the results to update the aggregator.</param>
        public void ResultToRecoverBadSectorsResponseAggregator(DoRecoverBadSectorsResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "ResultToRecoverBadSectorsResponseAggregator");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("aggregator: " + JsonConvert.SerializeObject(aggregator) +
                                            ", ldeApiResult: " + JsonConvert.SerializeObject(ldeApiResult),
                                            "ResultToRecoverBadSectorsResponseAggregator");

            // The device entry is found by the Result's DeviceId. The null check below runs
            // outside the try block, so a missing device is neither logged by the catch nor
            // followed by the End log entry.
            var device = GetRecoverBadSectorsResponseAggregator(aggregator, ldeApiResult);
            if (device == null)
            {
                // The message carries the module, device and test ids plus the raw message, so the
                // failing Result can be traced from the log alone.
                throw new NullReferenceException("Device not found: Module " +
                                                 ldeApiResult.ModuleId +
                                                 " - Device: " + ldeApiResult.DeviceId +
                                                 " - Test: " + ldeApiResult.TestId +
                                                 " - Value: " + ldeApiResult.Message);
            }
            try
            {
                // Execution type picks the updater. For example, a PercentageComplete result with
                // message "40" sets the entry's PercentageComplete to 40, while a
                // CompleteMessageString result computes elapsed time and final status.
                switch (ldeApiResult.Execution)
                {
                    // DeviceTypes resets the entry and marks it Running; a repeated DeviceTypes
                    // result therefore wipes any counts gathered so far.
                    case ExecutionTypes.DeviceTypes:
                        UpdateDeviceInitialValues(device, ldeApiResult);
                        break;
                    case ExecutionTypes.StartupTimestamp:
                        UpdateStartTimestamp(device, ldeApiResult);
                        break;
                    case ExecutionTypes.Result:
                        UpdateDeviceResults(device, ldeApiResult);
                        break;
                    case ExecutionTypes.PercentageComplete:
                        UpdatePercentageComplete(device, ldeApiResult);
                        break;
                    case ExecutionTypes.CompleteMessageString:
                        UpdateElapsedTimeAndStatus(device, ldeApiResult);
                        break;
                    // Time results are accepted but leave the aggregator unchanged.
                    case ExecutionTypes.Time:
                        break;
                    default:
                        // An execution type with no case here is rejected; the catch below logs it
                        // and rethrows it like any updater failure.
                        throw new ArgumentException(String.Format("Invalid execution type in ldeApiResult: {0}", ldeApiResult.Execution));
                }
                
                LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: aggregator: " + JsonConvert.SerializeObject(aggregator),
                                                "ResultToRecoverBadSectorsResponseAggregator");

            }catch (Exception ex)
            {
                // Any updater exception is logged with its stack and rethrown unchanged with
                // throw, so the caller still sees the original exception type, and the finally
                // block writes the End entry on both paths.
                LoggerFactory.Error<DoRecoverBadSectorsMapper>("Exception was thrown when updating the aggregator", ex, "ResultToRecoverBadSectorsResponseAggregator");
                throw;
            }
            finally
            {
                LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "ResultToRecoverBadSectorsResponseAggregator");
            }
        }

        /// <summary>
        /// Update the device with the Initial values.
        /// </summary>
        /// 
        /// <param name="device">The device where all results are saved</param>
        /// <param name="ldeApiResult">the result form LdeApi</param>
        private void UpdateDeviceInitialValues(RecoverBadSectorsResponseAggregator device, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "UpdateDeviceInitialValues");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("device:" + JsonConvert.SerializeObject(device) + 
                                                           ", ldeApiResult:" + JsonConvert.SerializeObject(ldeApiResult),
                                                           "UpdateDeviceInitialValues");
            // The Result message is taken as the device name. All sector counters and the
            // percentage are cleared and the elapsed time emptied, but StartTimestamp is left as
            // it was.
            device.DeviceName = ldeApiResult.Message;
            device.PercentageComplete = 0;
            device.NumberOfSectors = 0;
            device.NumberOfBadSectors = 0;
            device.NumberOfFixedSectors = 0;
            device.NumberOfNonFixedSectors = 0;
            // Running replaces the NotScanned value set when the aggregator was created.
            device.Status = TestResultType.Running;
            device.ElapsedTime = string.Empty;

            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: device: " + JsonConvert.SerializeObject(device),
                                            "UpdateDeviceInitialValues");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "UpdateDeviceInitialValues");
        }

        /// <summary>
        /// Updates the device with the start timestamp from the execution.
        /// </summary>
        /// 
        /// <param name="device">The device where all results are saved</param>
        /// <param name="ldeApiResult">the result for the Tool Execution.</param>
        /// 
        /// <exception cref="FormatException">Couldn't parse the date</exception>
        private void UpdateStartTimestamp(RecoverBadSectorsResponseAggregator device, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "UpdateStartTimestamp");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("device:" + JsonConvert.SerializeObject(device) + 
                                            ", ldeApiResult:" + JsonConvert.SerializeObject(ldeApiResult), 
                                            "UpdateStartTimestamp");
            
            // Parsing uses the exact format constant with the invariant culture and no styles, so
            // surrounding whitespace or any deviation from the format fails. A null message also
            // fails, and every failure becomes a FormatException rather than a default date.
            if (!DateTime.TryParseExact(ldeApiResult.Message, MapperConstants.RFC_2822_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDate))
            {
                throw new FormatException("Couldn't parse date: Module " +
                                          ldeApiResult.ModuleId +
                                          " - Device: " +
                                          ldeApiResult.DeviceId +
                                          " - Test: " +
                                          ldeApiResult.TestId +
                                          " - Value: " +
                                          ldeApiResult.Message);
            }
            // This value is the start point that UpdateElapsedTimeAndStatus subtracts from the end
            // date, so it must arrive before the completion message.
            device.StartTimestamp = startDate;

            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: device: " + JsonConvert.SerializeObject(device),
                                            "UpdateStartTimestamp");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "UpdateStartTimestamp");
        }

        /// <summary>
        /// Updates the device results by deserializing the message of the result, calling the toolMessage deserializer with the properties of the tool.
        /// </summary>
        /// 
        /// <param name="device">The device where all results are saved</param>
        /// <param name="ldeApiResult">the result for the Tool Execution.</param>
        ///
        private void UpdateDeviceResults(RecoverBadSectorsResponseAggregator device, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "UpdateDeviceResults");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("device:" + JsonConvert.SerializeObject(device)+
                                                           ", ldeApiResult:" + JsonConvert.SerializeObject(ldeApiResult), 
                                                           "UpdateDeviceResults");

            try
            {
                // The message is read as a ToolMessage JSON object. Malformed JSON raises
                // JsonReaderException, which is only logged below, so a bad result leaves the
                // counts unchanged and does not stop the run. A JSON literal null yields a null
                // object and is skipped by the check.
                ToolMessage toolMessage = JsonConvert.DeserializeObject<ToolMessage>(ldeApiResult.Message);
                if (toolMessage != null)
                {
                    // Message types other than the two listed fall through and change nothing.
                    switch (toolMessage.Type)
                    {
                        // The pre-fix message sets bad, fixed and non-fixed counts but leaves
                        // NumberOfSectors as it was.
                        case ToolMessageType.StoragePreFixMessage:
                            device.NumberOfBadSectors = toolMessage.Properties.NumberOfBadSectors;
                            device.NumberOfFixedSectors = toolMessage.Properties.NumberOfFixedSectors;
                            device.NumberOfNonFixedSectors = toolMessage.Properties.NumberOfNonFixedSectors;
                            break;
                        // The post-fix message sets all four counters, including the total number
                        // of sectors.
                        case ToolMessageType.StoragePostFixMessage:
                            device.NumberOfSectors = toolMessage.Properties.NumberOfSectors;
                            device.NumberOfBadSectors = toolMessage.Properties.NumberOfBadSectors;
                            device.NumberOfFixedSectors = toolMessage.Properties.NumberOfFixedSectors;
                            device.NumberOfNonFixedSectors = toolMessage.Properties.NumberOfNonFixedSectors;
                            break;
                    }
                }
            }
            catch(JsonReaderException e)
            {
                LoggerFactory.Error<DoRecoverBadSectorsMapper>("The message received can not be deserialize as a ToolMessage: " + ldeApiResult.Message,e, "UpdateDeviceResults");
            }

            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: device: " + JsonConvert.SerializeObject(device),
                                            "UpdateDeviceResults");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "UpdateDeviceResults");
        }


        /// <summary>
        /// Updates the device with the percentage.
        /// </summary>
        ///
        /// <param name="device">The device where all results are saved</param>
        /// <param name="ldeApiResult">the result for the Tool Execution.</param>
        /// 
        /// <exception cref="ArgumentException">The value received is not an integer between 0 and 100</exception>
        private void UpdatePercentageComplete(RecoverBadSectorsResponseAggregator device, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "UpdatePercentageComplete");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("device:" + JsonConvert.SerializeObject(device)+
                                                           ", ldeApiResult:" + JsonConvert.SerializeObject(ldeApiResult),
                                                           "UpdatePercentageComplete");

            // The text must parse as an integer in the inclusive range 0 to 100. For example "42"
            // gives 42, while "101", "-1", "42.5" or an empty string throw ArgumentException with
            // the ids and raw value.
            if (!int.TryParse(ldeApiResult.Message, out int percentage) || percentage < 0 || percentage > 100)
            {
                throw new ArgumentException("Invalid value for percentage: Module " +
                                            ldeApiResult.ModuleId +
                                            " - Device: " +
                                            ldeApiResult.DeviceId +
                                            " - Test: " +
                                            ldeApiResult.TestId +
                                            " - Value: " +
                                            ldeApiResult.Message);
            }
            // The value replaces the previous percentage outright, so a lower later value moves
            // progress backwards.
            device.PercentageComplete = percentage;

            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: device: " + JsonConvert.SerializeObject(device),
                                            "UpdatePercentageComplete");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "UpdatePercentageComplete");
        }

        /// <summary>
        /// Updates the device elapsed time and status. The message is deserialized as a string dictionary
        /// to get the timestamp and result. These values are used to get the elapsed time and status.
        /// </summary>
        /// 
        /// <param name="device">The device where all results are saved</param>
        /// <param name="ldeApiResult">the result for the Tool Execution.</param>
        /// 
        /// <exception cref="FormatException">Couldn't parse the date</exception>
        private void UpdateElapsedTimeAndStatus(RecoverBadSectorsResponseAggregator device, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "UpdateElapsedTimeAndStatus");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("device:" + JsonConvert.SerializeObject(device)+
                                                           ", ldeApiResult:" + JsonConvert.SerializeObject(ldeApiResult),
                                                           "UpdateElapsedTimeAndStatus");

            try
            {
                // The message must be a flat JSON object of string values holding at least the
                // keys timestamp and result. A missing key throws KeyNotFoundException, which is
                // not caught here and reaches the caller's catch.
                var dataStringGeneral = JsonConvert.DeserializeObject<Dictionary<string, string>>(ldeApiResult.Message);

                // The end date uses the same exact format and culture as the start timestamp, so
                // both ends of the elapsed time are read the same way.
                if (!DateTime.TryParseExact(dataStringGeneral["timestamp"], MapperConstants.RFC_2822_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var endDate))
                {
                    throw new FormatException("Couldn't parse date: Module " +
                                          ldeApiResult.ModuleId +
                                          " - Device: " +
                                          ldeApiResult.DeviceId +
                                          " - Test: " +
                                          ldeApiResult.TestId +
                                          " - Value: " +
                                          ldeApiResult.Message);
                }

                // The boolean return is ignored and case is not checked. When the text does not
                // parse, result holds the enum's default value, which then goes through the same
                // status lookup as a real code.
                Enum.TryParse<ToolResultsType>(dataStringGeneral["result"], true, out var result);

                // Elapsed time is the end date minus the stored start. For example, a start of
                // 10:00:00 and an end of 10:05:30 give a span of 5 minutes 30 seconds, formatted
                // with the elapsed-time constant.
                device.ElapsedTime = (endDate - device.StartTimestamp).ToString(MapperConstants.ELAPSED_TIME);
                // Status depends on the non-fixed count already stored, so the post-fix Result
                // must be applied before this completion message to affect the outcome.
                device.Status = GetRecoverBadSectorsStatus(result, device.NumberOfNonFixedSectors);
            }
            catch (JsonReaderException ex)
            {
                // Unlike UpdateDeviceResults, a JSON error here is rethrown after logging, because
                // without the timestamp and result no status can be set.
                LoggerFactory.Error<DoRecoverBadSectorsMapper>("Exception was thrown when deserializing the object", ex, "UpdateElapsedTimeAndStatus");
                throw;
            }

            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Aggregator after update: device: " + JsonConvert.SerializeObject(device),
                                            "UpdateElapsedTimeAndStatus");

            LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "UpdateElapsedTimeAndStatus");
        }

        /// <summary>
        /// Gets the recoverBadSectors response aggregator for the device in the aggregator.
        /// </summary>
        ///
        /// <param name="aggregator">the aggregator where the device may be.</param>
        /// <param name="ldeApiResult">the result with the device id.</param>
        ///
        /// <returns>Returns the RecoverBadSectors response aggregator with device id equals to the ldeApiResult id.</returns>
        private RecoverBadSectorsResponseAggregator GetRecoverBadSectorsResponseAggregator(DoRecoverBadSectorsResponseAggregator aggregator, Result ldeApiResult)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "GetRecoverBadSectorsResponseAggregator");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>("aggregator: " + JsonConvert.SerializeObject(aggregator) +
                                            ", ldeApiResult: " + JsonConvert.SerializeObject(ldeApiResult),
                                            "GetRecoverBadSectorsResponseAggregator");
            try
            {
                // The first entry whose DeviceId equals the Result's DeviceId is returned, or null
                // when none matches; the caller turns null into an exception. An entry with a null
                // DeviceId makes the Equals call throw, which the catch logs and rethrows.
                var device = aggregator.Devices.FirstOrDefault(d => d.DeviceId.Equals(ldeApiResult.DeviceId));
                LoggerFactory.Trace<DoRecoverBadSectorsMapper>("Device found: " + JsonConvert.SerializeObject(device),
                                                "GetRecoverBadSectorsResponseAggregator");
                return device;
            }catch(Exception ex)
            {
                LoggerFactory.Error<DoRecoverBadSectorsMapper>("Exception", ex, "GetRecoverBadSectorsResponseAggregator");
                throw;
            }finally
            {
                LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "GetRecoverBadSectorsResponseAggregator");
            }

        }

        /// <summary>
        /// Sets the RecoverBadSectors status according to the code status deserialized.
        /// </summary>
        /// <remarks>
        /// If the codeStatus wasn't found in map, the nonFixedSectors' number is used as the test result type.
        /// </remarks>
        ///
        /// <param name="codeStatus">the type of the status.</param>
        /// <param name="nonFixedSectors">the number of the nonFixedSectors.</param>
        ///
        /// <returns>Returs the RecoverBadSectors test result type.</returns>
        private TestResultType GetRecoverBadSectorsStatus(ToolResultsType codeStatus, long nonFixedSectors)
        {
            LoggerFactory.Info<DoRecoverBadSectorsMapper>("Start", "GetRecoverBadSectorsStatus");
            LoggerFactory.Trace<DoRecoverBadSectorsMapper>(string.Format("{0}: {1}, {2}: {3}", "codeStatus", codeStatus, "nonFixedSectors", nonFixedSectors),
                "GetRecoverBadSectorsStatus");

            // The table is rebuilt on every call. Any code found in it wins over the sector count.
            // ErrorExecutionScript maps to Error and Scheduled maps to Queued, whatever
            // nonFixedSectors holds.
            Dictionary<ToolResultsType, TestResultType> recoverBadSectorsStatusToTestResultType = new Dictionary<ToolResultsType, TestResultType>()
            {
                { ToolResultsType.Canceled, TestResultType.Canceled },
                { ToolResultsType.OutOfDiskTemporaryAreaSpace, TestResultType.OutOfDiskTemporaryAreaSpace },
                { ToolResultsType.SkippedMirrorPartition, TestResultType.SkippedMirrorPartition },
                { ToolResultsType.ErrorExecutionScript, TestResultType.Error },
                { ToolResultsType.Scheduled, TestResultType.Queued },
            };

            // A code found in the table decides the status on its own. Otherwise the sector count
            // decides: for example, Canceled with 3 non-fixed sectors gives Canceled, an unlisted
            // code with 3 gives AbortedWithBadSectors, and an unlisted code with 0 gives
            // Successful.
            if (recoverBadSectorsStatusToTestResultType.ContainsKey(codeStatus))
            {
                TestResultType status = recoverBadSectorsStatusToTestResultType[codeStatus];
                LoggerFactory.Debug<DoRecoverBadSectorsMapper>(string.Format("Returned with status: {0}", status),
                    "GetRecoverBadSectorsStatus");
                return status;
            }
            else if (nonFixedSectors > 0)
            {
                LoggerFactory.Debug<DoRecoverBadSectorsMapper>(string.Format("Returned with status: {0}", TestResultType.AbortedWithBadSectors),
                    "GetRecoverBadSectorsStatus");
                return TestResultType.AbortedWithBadSectors;
            }
            else
            {
                LoggerFactory.Debug<DoRecoverBadSectorsMapper>(string.Format("Returned with status: {0}", TestResultType.Successful),
                    "GetRecoverBadSectorsStatus");
                LoggerFactory.Info<DoRecoverBadSectorsMapper>("End", "GetRecoverBadSectorsStatus");
                return TestResultType.Successful;
            }
        }

    }
}
