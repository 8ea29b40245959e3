using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Models;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.LdeApi.Manager.Services;
using Xunit;

namespace Tests.NormeVikLdeApi
{
    /// <summary>
    /// The manager as the engine services of the add-in call it, on the engine stand-in (lsdk.c) in
    /// process. The tests share the singleton.
    /// </summary>
    public class LdeApiManagerTests
    {
        private static readonly LdeApiManager Manager = LdeApiManager.GetInstance();

        public LdeApiManagerTests()
        {
            // The engine in process, as the manager starts: the NormeVik add-in (033) switches the mode of this one manager.
            Manager.ChangeServerMode(ServerInitMode.SystemOrAdmin).Wait();
        }

        [Fact]
        public async Task ItemsToScanComeFromTheEngine()
        {
            var items = await Manager.LdeApiGetItemsToScan(new List<string> { "cpu", "memory" });

            Assert.False(items.IsUacDenied);
            Assert.Equal(new[] { "cpu", "memory" }, items.CategoryInformation.ConvertAll(c => c.Id));
            Assert.Empty((await Manager.LdeApiGetDevicesRecoverBadSectors()).CategoryInformation);
        }

        /// <summary>A scan, a thermal-tool run, a recovery run and an estimate over the loaded modules only: a module the machine lacks loads none.</summary>
        [Fact]
        public async Task ScanNeedsLoadedModules()
        {
            Assert.Empty((await Manager.LdeApiGetItemsToScan(new List<string> { "fan" })).CategoryInformation);
            var progress = new List<DoScanResponse>();
            var error = await Assert.ThrowsAsync<ArgumentException>(() => Manager.LdeApiDoScan(new DoScanRequest(), progress.Add));

            Assert.Contains("Load the modules first", error.Message);
            Assert.Empty(progress);
            await Assert.ThrowsAsync<ArgumentException>(() => Manager.DoExecutionThermalTool(new DoThermalToolRequest()));
            await Assert.ThrowsAsync<ArgumentException>(() => Manager.LdeApiDoRecoverBadSectors(
                new RecoverBadSectorsRequest { Devices = new List<string> { "1" } }, null));
            await Assert.ThrowsAsync<ArgumentException>(() => Manager.GetEstimatedTimes(new DoScanRequest()));
            Manager.LdeApiCancelScan();
        }

        /// <summary>The status poll and widget settings reach the engine: an idle engine is not busy.</summary>
        [Fact]
        public async Task StatusAndWidgetSettingsReachTheEngine()
        {
            await Manager.ChangeServerMode(ServerInitMode.SystemOrAdmin);
            Assert.False(await Manager.LdeApiGetStatus());
            await Manager.UpdateWidgetSettings("dark");
        }

        /// <summary>After a switch to the user's server the next call starts LdeApiServer.exe, which is refused unsigned.</summary>
        [Fact]
        public async Task ChangeServerModeRebuildsTheClientInTheNewMode()
        {
            await Manager.ChangeServerMode(ServerInitMode.User);
            try
            {
                Assert.Equal(ServerInitMode.AsDeElevatedUser, LdeApiManager.ServerInitMode);
                await Assert.ThrowsAsync<System.Security.SecurityException>(() => Manager.LdeApiGetStatus());
            }
            finally
            {
                await Manager.ChangeServerMode(ServerInitMode.SystemOrAdmin);
            }
        }

        /// <summary>The last scan, its results and its log are read from the saved engine logs of the user's folder.</summary>
        [Fact]
        public async Task SavedLogGivesTheLastScanItsResultsAndItsLog()
        {
            // Dated after any real scan of this machine, so that it is the last one.
            var file = Path.Combine(LogConstants.UserLogsDir, "lde_log_2099-1-31_15-45-0.json");
            Directory.CreateDirectory(LogConstants.UserLogsDir);
            File.WriteAllText(file, LdeApiServicesTests.Log.Replace("2024", "2099"));
            try
            {
                Assert.Equal(new DateTime(2099, 1, 31, 15, 45, 0), await Manager.GetLastLogStartTime());
                Assert.True((await Manager.LdeApiGetPreviousResults("20990131T154500;x")).hasPreviousResults);
                Assert.NotNull((await Manager.LdeApiGetScanLog("20990131T154500")).scanSummary);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task ResultsAndLogsForNoScanDateAreEmpty()
        {
            Assert.False((await Manager.LdeApiGetPreviousResults(null)).hasPreviousResults);
            Assert.Null((await Manager.LdeApiGetScanLog("")).scanSummary);
            await Assert.ThrowsAnyAsync<FormatException>(() => Manager.LdeApiGetPreviousResults("not a date"));
        }
    }

    public class LdeApiServicesTests
    {
        internal const string Log = "{\"start_time\":\"20240131T154500\",\"finish_time\":\"20240131T155012\",\"iterations\":[{\"start_time\":\"20240131T154500\",\"modules\":[]}]}";

        /// <summary>Both log folders are read; a file whose name holds an impossible date does not stop the others.</summary>
        [Fact]
        public async Task LogHistoryIsReadFromBothFolders()
        {
            var system = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "026-sys-" + Guid.NewGuid())).FullName;
            var user = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "026-usr-" + Guid.NewGuid())).FullName;
            try
            {
                File.WriteAllText(Path.Combine(system, "lde_log_2024-1-31_15-45-0.json"), Log);
                File.WriteAllText(Path.Combine(user, "lde_log_2024-2-1_9-0-0.json"), Log.Replace("20240131T15", "20240201T09"));
                File.WriteAllText(Path.Combine(user, "lde_log_2024-13-1_0-0-0.json"), "{}");
                File.WriteAllText(Path.Combine(user, "notes.json"), Log);

                var logs = await new LogHistoryService(system + "/", user + "/").GetLogHistory(new LogHistoryFilters { NumberOfLog = 5 });

                Assert.Equal(new[] { new DateTime(2024, 2, 1, 9, 45, 0), new DateTime(2024, 1, 31, 15, 45, 0) },
                    logs.ConvertAll(l => l.StartTime));
            }
            finally
            {
                Directory.Delete(system, true);
                Directory.Delete(user, true);
            }
        }

        [Fact]
        public void WidgetSettingsFollowTheLocale()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja");
                var settings = LdeWidgetSettings.GetModuleSettings("dark");
                Assert.Equal("ja", settings.Language);
                Assert.Equal("dark_ja", settings.Style);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
