using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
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

        [Fact]
        public void CheckForUpdatesFindsThePackageOfTheCatalog()
        {
            // The engine's own end-to-end setup: a one-package catalog on a local web server.
            // The search sets the engine's process-wide run type; the engine's own tests run as the plugin.
            using (new Tests.Rendavan.PipelineEndToEndTests())
            {
                // Windows always holds the user's language here; the agent reads it.
                using (var international = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Control Panel\International"))
                    international.SetValue("sLanguage", "ENU");
                var progress = new List<Response>();
                Response response;
                try
                {
                    response = Call("Get-AvailableUpdates", "{\"Language\":\"en\"}", progress);
                }
                finally
                {
                    global::Telrevex.Util.EnvironmentUtilities.ExecuteType = global::Telrevex.Util.Enum.ExecuteType.PLUGIN;
                }

                JObject result = JObject.Parse(response.Payload);
                Assert.Equal("0", (string)result["Status"]);
                Assert.Equal("pkg1", (string)result["UpdateInfo"].Single()["PackageID"]);
                Assert.NotEmpty(progress);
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
