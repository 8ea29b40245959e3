using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using GarneVel.SystemUpdateAddin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Rendavan.Engine;
using Rendavan.Environment;
using Telrevex.XmlPackageProcessor;
using Update = Rendavan.Beans.Update;
using Xunit;

namespace Tests.GarneVel
{
    // The System Update add-in loaded through MEF as the host loads it; its engine (038) keeps
    // one set of settings a process, so these run in the engine's collection.
    [Collection("Rendavan engine")]
    public class SystemUpdateAddinTests
    {
        private static readonly IAddin Addin = new CompositionContainer(new AssemblyCatalog(typeof(global::GarneVel.SystemUpdateAddin.ContractAgent).Assembly))
            .GetExportedValues<IAddin>().Single(a => a.Name == "EvritraSystemUpdateAddin");

        private static Response Call(string command, string payload, List<Response> progress = null) =>
            Addin.HandleRequest(new Request { Contract = "SystemUpdate", Command = command, Payload = payload }, r => progress?.Add(r));

        private static readonly string Installer = EnvironmentManager.GetAppDataFolder() + @"session\Repository\pkg1\pkg1.exe";

        private static JObject Run(string command, string payload) => JObject.Parse(Call(command, payload).Payload);

        private static string Value(JToken items, string name) => (string)items.Single(i => (string)i["name"] == name)["value"];

        // The engine's own end-to-end setup (a one-package catalog on a local web server, no session
        // under way), a search through the add-in, then the job. The search sets the engine's
        // process-wide run type; the engine's own tests run as the plugin.
        private static void AfterSearch(Action<JObject, List<Response>> job)
        {
            using (new Tests.Rendavan.PipelineEndToEndTests())
            using (var language = new FoundRegistryValues())
            {
                // Windows always holds the user's language here; the agent reads it.
                language.Set(Registry.CurrentUser, @"Control Panel\International", "sLanguage", "ENU");
                UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.idle);
                var progress = new List<Response>();
                try
                {
                    job(JObject.Parse(Call("Get-AvailableUpdates", "{\"Language\":\"en\"}", progress).Payload), progress);
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Evritra\Pkg1", false);
                    global::Telrevex.Util.EnvironmentUtilities.ExecuteType = global::Telrevex.Util.Enum.ExecuteType.PLUGIN;
                }
            }
        }

        // The auto update runs on a task of its own: the agent's running flag is set before that task
        // starts and cleared at its end. A run that has not ended in two minutes fails the test.
        private static void WaitForTheAutoUpdate()
        {
            Stopwatch running = Stopwatch.StartNew();
            while (SystemUpdateAgent.DownloadAndInstallHandler.Agent.GetInstanceRunningValue())
            {
                Assert.True(running.Elapsed < TimeSpan.FromMinutes(2), "the auto update has not ended");
                Thread.Sleep(100);
            }
        }

        // Installed by other means after the search (the registry value its installer would set):
        // the install step's detection records it as installed.
        private static void InstallByDetection()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\Pkg1"))
                k.SetValue("Installed", 1);
            Run("Do-DownloadAndInstallUpdates", "{\"UpdateList\":[\"pkg1\"]}");
        }

        [Fact]
        public void CheckForUpdatesFindsThePackageOfTheCatalog()
        {
            AfterSearch((found, progress) =>
            {
                Assert.Equal("0", (string)found["Status"]);
                Assert.Equal("pkg1", (string)found["UpdateInfo"].Single()["PackageID"]);
                Assert.NotEmpty(progress);
            });
        }

        // Both request forms download the installer and answer, each in its words, the install's
        // result (here the signature check refuses it) and a date as its install date.
        [Theory]
        [InlineData("{\"UpdateList\":[\"pkg1\"]}", "0", "install-failed")]
        [InlineData("{\"UpdateItem\":[{\"PackageID\":\"pkg1\",\"action\":\"DownloadAndInstall\"}]}", "1", "InstallFailed")]
        public void DownloadAndInstallFetchesAndAnswersTheResult(string request, string status, string result)
        {
            AfterSearch((found, progress) =>
            {
                JObject done = Run("Do-DownloadAndInstallUpdates", request);

                Assert.Equal(status, (string)done["Status"]);
                Assert.Equal(result, (string)done["UpdateResultItem"].Single()["actionResult"]);
                Assert.True(DateTime.TryParse((string)done["UpdateResultItem"].Single()["InstallDate"], out _));
                Assert.True(File.Exists(Installer));
            });
        }

        [Fact]
        public void HistoryAndLastInstalledFollowACompletedInstall()
        {
            AfterSearch((found, progress) =>
            {
                InstallByDetection();

                JToken item = Run("Get-UpdateHistory", "{}")["UpdateHistoryList"].Select(h => h["UpdateAttributeItemList"]).Single(l => Value(l, "PackageID") == "pkg1");
                Assert.Equal("Installed", Value(item, "Status"));
                Assert.NotEmpty(Value(Run("Get-MostRecentUpdateInfo", "{}")["MostRecentUpdateList"], "UpdatesLastInstalled"));
            });
        }

        [Fact]
        public void CriticalCountFollowsSearchAndInstall()
        {
            AfterSearch((found, progress) =>
            {
                Assert.Equal("1", (string)Run("Get-CriticalUpdateNumber", "{}")["CriticalUpdateNumber"]);
                InstallByDetection();
                Assert.Equal("0", (string)Run("Get-CriticalUpdateNumber", "{}")["CriticalUpdateNumber"]);
            });
        }

        // Both runs pick the package and stop at the user's prompt, which needs a desktop (none here).
        [Fact]
        public void AutoUpdateRunsOnTheRequestedPackage()
        {
            AfterSearch((found, progress) =>
            {
                Assert.Equal("0", (string)Run("Do-AutoUpdate", "{\"Include\":[\"pkg1\"]}")["Status"]);
                WaitForTheAutoUpdate();

                Assert.Equal("pkg1", Assert.Single(UpateTaskListDataBase.Instance.GetUpdateStatusList()).PackageID);
            });
        }

        [Fact]
        public void ScheduledRunPicksTheCriticalPackage()
        {
            AfterSearch((found, progress) =>
            {
                Addin.OnSchedulerEvent(new ScheduleEventArgs { TaskName = "ZenviDex_WeeklyTask" });

                Assert.Equal("pkg1", Assert.Single(UpateTaskListDataBase.Instance.GetUpdateStatusList()).PackageID);
            });
        }

        // A scheduled check that finds nothing leaves the engine idle: the next auto update starts.
        [Fact]
        public void AutoUpdateStartsAfterAScheduledCheckThatFoundNothing()
        {
            AfterSearch((found, progress) =>
            {
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\Pkg1"))
                    k.SetValue("Installed", 1);
                Addin.OnSchedulerEvent(new ScheduleEventArgs { TaskName = "ZenviDex_WeeklyTask" });

                Assert.Equal("0", (string)Run("Do-AutoUpdate", "{\"Include\":[\"pkg1\"]}")["Status"]);
                WaitForTheAutoUpdate();
            });
        }

        // A required reboot among the pending updates is found after a forced one too.
        [Fact]
        public void RequiredRebootIsFoundAfterAForcedOne()
        {
            string db = EnvironmentManager.GetAppDataFolder() + @"session\available_updates.json";
            string kept = File.Exists(db) ? File.ReadAllText(db) : null;
            var updates = new Dictionary<string, Update>
            {
                ["pkgF"] = new Update { Package = new PackageElement { Id = "pkgF", Files = new FilesElement(), Reboot = new RebootElement { Type = RebootType.FORCE_REBOOT } } },
                ["pkgR"] = new Update { Package = new PackageElement { Id = "pkgR", Files = new FilesElement(), Reboot = new RebootElement { Type = RebootType.REBOOT_REQUIRED } } },
            };
            PluginDataBase.Instance.SavePluginDatabase(updates, null);
            try
            {
                string[] normal = null;
                bool delayed = false, force = false, restart = false;
                Call("Get-IgnoredUpdates", "{}"); // the add-in makes its agent at its first request
                SystemUpdateAgent.DownloadAndInstallHandler.Agent.SeparateListByRebootType(new[] { "pkgF", "pkgR" }, ref normal, ref delayed, ref force, ref restart);

                Assert.True(force);
                Assert.True(restart);
            }
            finally
            {
                if (kept == null)
                    File.Delete(db);
                else
                    File.WriteAllText(db, kept);
            }
        }

        // A run that throws (here the AC power check of a reboot-type package, which needs a desktop)
        // leaves no update details: a package of the task list that the user cancelled still fails the answer.
        [Fact]
        public void CancelledPackageIsAnsweredWhenTheRunThrew()
        {
            string db = EnvironmentManager.GetAppDataFolder() + @"session\available_updates.json";
            string kept = File.Exists(db) ? File.ReadAllText(db) : null;
            var pkg = new Update { Id = "pkg1", Package = new PackageElement { Id = "pkg1", Files = new FilesElement(), Reboot = new RebootElement { Type = RebootType.REBOOT_REQUIRED } } };
            PluginDataBase.Instance.SavePluginDatabase(new Dictionary<string, Update> { ["pkg1"] = pkg }, null);
            try
            {
                UpateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDownloadAndInstall(new[] { pkg, new Update { Package = new PackageElement { Id = "pkg2" } } }, 0);
                UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus("pkg2", UpdateTaskStatus.canceled);

                JObject done = Run("Do-DownloadAndInstallUpdates", "{\"UpdateItem\":[{\"PackageID\":\"pkg1\",\"action\":\"DownloadAndInstall\"}]}");
                Assert.Equal("1", (string)done["Status"]);
                Assert.Equal("Canceled", (string)done["UpdateResultItem"].Single(i => (string)i["PackageID"] == "pkg2")["actionResult"]);
            }
            finally
            {
                UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.idle);
                if (kept == null)
                    File.Delete(db);
                else
                    File.WriteAllText(db, kept);
            }
        }

        [Fact]
        public void ScheduleSetIsTheScheduleRead()
        {
            // The first read creates the schedule; a change is only taken on an existing one.
            Call("Get-UpdateSchedule", "{\"FilterType\":\"Severity\"}");
            Call("Set-UpdateSchedule", "{\"ScheduleleItem\":[{\"name\":\"SchedulerAbility\",\"value\":\"ON\"},{\"name\":\"DayOfWeek\",\"value\":\"Friday\"},{\"name\":\"UTCTimeToCheck\",\"value\":\"10:00:00\"}]}");

            JObject schedule = JObject.Parse(Call("Get-UpdateSchedule", "{\"FilterType\":\"Severity\"}").Payload);

            Assert.Equal("Success", (string)schedule["Status"]);
            Assert.Equal("Friday", (string)schedule["ScheduleleItem"].Single(i => (string)i["name"] == "DayOfWeek")["value"]);
        }

        [Fact]
        public void IgnoredUpdateIsKeptUntilUnignored()
        {
            Call("Set-IgnoredUpdates", "{\"IgnoredUpdates\":[{\"PackageName\":\"PKG9\",\"IsIgnored\":\"true\"}]}");
            Assert.Contains("PKG9", Call("Get-IgnoredUpdates", "{}").Payload);

            Call("Set-IgnoredUpdates", "{\"IgnoredUpdates\":[{\"PackageName\":\"PKG9\",\"IsIgnored\":\"false\"}]}");
            Assert.DoesNotContain("PKG9", Call("Get-IgnoredUpdates", "{}").Payload);
        }

        [Fact]
        public void UnknownCommandsAndUpdatesAreRefused()
        {
            Assert.Equal(404, Call("Get-Nothing", "{}").ErrorCode);
            Assert.Equal(404, Addin.HandleRequest(new Request { Contract = "Other", Command = "Get-Capability" }, r => { }).ErrorCode);
            Assert.Contains("Cannot find the update in history", Call("Do-RollbackUpdate", "{\"PackageId\":\"nothing\"}").Payload);
        }
    }
}
