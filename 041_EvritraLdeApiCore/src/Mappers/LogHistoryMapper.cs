/*
 * Copies a deserialized JSON log history into the client model types field by field, following its
 * nesting: history, iterations, modules, diagnostics, tests and messages. The public method builds
 * the top object and passes the iteration list to a helper. At each deeper level, factory methods
 * return Converter delegates for ConvertAll, and property and resource maps become lists of
 * key/value objects. Unqualified type names resolve to the Models types through the using
 * directive, while the JsonObjects inputs are written with their namespace. Only a null history is
 * handled, so every nested list and map must be present; list order is kept at every level.
 */
using Evritra.LdeApi.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.LdeApi.Core.Mappers
{
    public static class LogHistoryMapper
    {
        /// <summary>
        /// Returns null for a null input. Otherwise every list in the result is newly built, so
        /// later changes to the JSON object's lists do not reach it.
        /// </summary>
        public static LogHistory ConvertLdeApiLogHistoryToClientLogHistory(Evritra.LdeApi.Core.JsonObjects.LogHistory logHistory)
        {
            if (logHistory == null)
            {
                return null;
            }

            // Arguments are positional, and many share a type (string, DateTime, int), so swapping
            // two still compiles but puts values in the wrong fields. WiredEthernetMacAddress1 is
            // read through its getter, so its extension-data fallback applies; AdditionalData
            // itself is not copied.
            var clientModelLogHistory = new LogHistory(
                logHistory.ApplicationVersion,
                logHistory.BiosVersion,
                logHistory.FinishTime,
                logHistory.FinishTimeEpoch,
                ConvertLogHistoryIterationsToClientLogHistory(logHistory.Iterations),
                logHistory.MachineModel,
                logHistory.MachineSerialNumber,
                logHistory.MachineTypeModel,
                logHistory.MachineTypeModelIsValid,
                logHistory.MachineUuid,
                logHistory.ModelNameIsValid,
                logHistory.SerialNumberIsValid,
                logHistory.StartTime,
                logHistory.StartTimeEpoch,
                logHistory.TotalIterations,
                logHistory.WiredEthernetMacAddress1,
                logHistory.WirelessMacAddress1
            );

            return clientModelLogHistory;
        }

        /// <summary>
        /// ConvertAll keeps order and count. For example, 2 iterations of 3 modules each give a
        /// 2-item read-only list whose items each hold 3 modules. A null Iterations, Modules or
        /// Diagnostics list throws NullReferenceException, while empty lists give empty results.
        /// Only the outer list is wrapped read-only.
        /// </summary>
        private static IReadOnlyList<LogHistoryIteration> ConvertLogHistoryIterationsToClientLogHistory(
            List<LdeApi.Core.JsonObjects.LogHistoryIteration> iterations)
        {
            return iterations.ConvertAll(
                iteration => new LogHistoryIteration(
                    iteration.BatteryCharge,
                    iteration.FinalResultCode,
                    iteration.FinishTime,
                    iteration.FinishTimeEpoch,
                    iteration.Modules.ConvertAll(
                        iterationModule => new LogHistoryModule(
                            iterationModule.Diagnostics.ConvertAll(ConvertLogHistoryModuleDiagnosticsToClientLogHistory()),
                            iterationModule.Name,
                            iterationModule.SummaryResult)),
                    iteration.OverallStatus,
                    iteration.StartTime,
                    iteration.StartTimeEpoch
            )).AsReadOnly();
        }

        /// <summary>
        /// Returns a new Converter on each call, which ConvertAll applies to every diagnostic of a
        /// module. Properties and Resources go through the dictionary helpers and Tests through the
        /// test converter, so all three must be non-null.
        /// </summary>
        private static System.Converter<LdeApi.Core.JsonObjects.LogHistoryDiagnostic, Models.LogHistoryDiagnostic> ConvertLogHistoryModuleDiagnosticsToClientLogHistory()
        {
            return new System.Converter<LdeApi.Core.JsonObjects.LogHistoryDiagnostic, Models.LogHistoryDiagnostic>(
                                iterationModuleDiagnostic => new LogHistoryDiagnostic(
                                    iterationModuleDiagnostic.DeviceResult,
                                    iterationModuleDiagnostic.DisplayName,
                                    iterationModuleDiagnostic.HasUdi,
                                    ConvertDictionaryPropertiesToClientLog(iterationModuleDiagnostic.Properties),
                                    ConvertDictionaryResourceToClientLog(iterationModuleDiagnostic.Resources),
                                    iterationModuleDiagnostic.ResultCode,
                                    iterationModuleDiagnostic.StartTime,
                                    iterationModuleDiagnostic.StartTimeEpoch,
                                    iterationModuleDiagnostic.Tests.ConvertAll(ConvertLogHistoryTestsToClientLogHistory()),
                                    iterationModuleDiagnostic.Udi
                                )
                            );
        }

        /// <summary>
        /// Maps each test together with its messages, in their original order. Messages must be
        /// non-null, because ConvertAll is called on it directly.
        /// </summary>
        private static System.Converter<LdeApi.Core.JsonObjects.LogHistoryTest, Models.LogHistoryTest> ConvertLogHistoryTestsToClientLogHistory()
        {
            return new System.Converter<LdeApi.Core.JsonObjects.LogHistoryTest, Models.LogHistoryTest>(
                                iterationModuleDiagnosticTest => new LogHistoryTest(
                                    iterationModuleDiagnosticTest.Duration,
                                    iterationModuleDiagnosticTest.FinishTime,
                                    iterationModuleDiagnosticTest.FinishTimeEpoch,
                                    iterationModuleDiagnosticTest.Messages.ConvertAll(ConvertLogHistoryMessageToClientLogHistory()),
                                    iterationModuleDiagnosticTest.Name,
                                    iterationModuleDiagnosticTest.Result,
                                    iterationModuleDiagnosticTest.StartTime,
                                    iterationModuleDiagnosticTest.StartTimeEpoch
                                )
                            );
        }

        /// <summary>
        /// Copies one message's content, timestamp and type unchanged.
        /// </summary>
        private static System.Converter<LdeApi.Core.JsonObjects.LogHistoryMessage, Models.LogHistoryMessage> ConvertLogHistoryMessageToClientLogHistory()
        {
            return new System.Converter<LdeApi.Core.JsonObjects.LogHistoryMessage, Models.LogHistoryMessage>(
                                iterationModuleDiagnosticTestMessage => new LogHistoryMessage(
                                    iterationModuleDiagnosticTestMessage.Content,
                                    iterationModuleDiagnosticTestMessage.Timestamp,
                                    iterationModuleDiagnosticTestMessage.Type
                                )
                            );
        }

        /// <summary>
        /// Select over a null map throws ArgumentNullException, and an empty map gives an empty
        /// list. For example, {"a":"1"} becomes one item with Key "a" and Value "1". Items follow
        /// the dictionary's enumeration order.
        /// </summary>
        private static IReadOnlyList<Models.LogHistoryProperties> ConvertDictionaryPropertiesToClientLog(
            Dictionary<string, string> properties)
        {
            return properties
                    .Select(prop => new LogHistoryProperties { Key = prop.Key, Value = prop.Value })
                    .ToList()
                    .AsReadOnly();
        }

        /// <summary>
        /// Keeps each resource map as its own inner list, so [{"a":"1","b":"2"},{"c":"3"}] becomes
        /// two inner lists of 2 and 1 items. Only the outer list is wrapped read-only; the inner
        /// ones are plain List instances exposed through IReadOnlyList. A null list or null map
        /// throws ArgumentNullException.
        /// </summary>
        private static IReadOnlyList<IReadOnlyList<Models.LogHistoryResource>> ConvertDictionaryResourceToClientLog(
            List<Dictionary<string, string>> resources)
        {
            return resources
                    .Select(resource => resource.Select(entry =>
                        new LogHistoryResource { Key = entry.Key, Value = entry.Value })
                        .ToList())
                    .ToList()
                    .AsReadOnly();
        }
    }
}
