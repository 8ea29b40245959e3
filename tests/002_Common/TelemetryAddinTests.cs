using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Common
{
    public class TelemetryAddinTests : IClassFixture<TelemetryAddinFixture>
    {
        private const string Telemetry = "Vantage.Telemetry";
        private const string Normal = "tb_telemetry_normal_event";
        private const string Enforced = "tb_telemetry_enforced_event";
        private readonly TelemetryAddinFixture _f;

        public TelemetryAddinTests(TelemetryAddinFixture fixture)
        {
            _f = fixture;
        }

        private static string NewName() => "ev" + Guid.NewGuid().ToString("N");

        [Fact]
        public void LogEventStoresTheEventInTheAddinDatabase()
        {
            var name = NewName();
            var response = _f.Send(Telemetry, "LogEvent", TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedInSid));

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal(TelemetryAddinFixture.OptedInSid, Assert.Single(_f.Rows(Normal, name))[2]);
        }

        [Fact]
        public void AnEventDateInUtcIsStoredAsSent()
        {
            var name = NewName();
            _f.Send(Telemetry, "LogEvent", TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedInSid, ",\"EventDate\":\"2024-05-01T13:45:00.000Z\""));

            Assert.Equal("2024-05-01T13:45:00+00:00", Assert.Single(_f.Rows(Normal, name))[4]);
        }

        [Fact]
        public void AnEventWithoutNameIsDeniedWithMissingEventName()
        {
            var response = _f.Send(Telemetry, "LogEvent", TelemetryAddinFixture.Event(null, TelemetryAddinFixture.OptedInSid));

            Assert.Equal(13, response.ErrorCode);
            Assert.Equal("Deny, Missing event name", response.ErrorDesc);
        }

        [Fact]
        public void AnAppOutsideTheAllowListIsDenied()
        {
            var payload = TelemetryAddinFixture.Event(NewName(), TelemetryAddinFixture.OptedInSid).Replace("\"K1\"", "\"K9\"");

            Assert.Equal(14, _f.Send(Telemetry, "LogEvent", payload).ErrorCode);
        }

        [Fact]
        public void LogEnforcedEventIsStoredWhenTheUserOptedOutOfNormalEvents()
        {
            var name = NewName();
            var payload = TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedOutSid);

            Assert.Equal(4, _f.Send(Telemetry, "LogEvent", payload).ErrorCode);
            Assert.Equal(0, _f.Send(Telemetry, "LogEnforcedEvent", payload).ErrorCode);
            Assert.Single(_f.Rows(Enforced, name));
            Assert.Empty(_f.Rows(Normal, name));
        }

        [Fact]
        public void LogEnforcedAutoTrimPiiEventKeepsTheTrimOnlyForAnOptedOutUser()
        {
            string optedOut = NewName(), optedIn = NewName();
            const string trim = ",\"AutoTrimPii\":true";
            _f.Send(Telemetry, "LogEnforcedAutoTrimPiiEvent", TelemetryAddinFixture.Event(optedOut, TelemetryAddinFixture.OptedOutSid, trim));
            _f.Send(Telemetry, "LogEnforcedAutoTrimPiiEvent", TelemetryAddinFixture.Event(optedIn, TelemetryAddinFixture.OptedInSid, trim));

            Assert.Contains("\"AutoTrimPii\":true", Assert.Single(_f.Rows(Enforced, optedOut))[3]);
            Assert.Contains("\"AutoTrimPii\":false", Assert.Single(_f.Rows(Enforced, optedIn))[3]);
        }

        [Fact]
        public void LogEnforcedFullPackageEventTakesOnlyAWholePackage()
        {
            var name = NewName();
            var package = "{\\\"app_info\\\":{\\\"app_id\\\":\\\"K1\\\"},\\\"device_info\\\":{},\\\"user_info\\\":{},\\\"events\\\":[]}";
            var whole = TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedInSid).Replace("{\\\"a\\\":1}", package);

            Assert.Equal(0, _f.Send(Telemetry, "LogEnforcedFullPackageEvent", whole).ErrorCode);
            Assert.Single(_f.Rows("tb_telemetry_full_package_event", name));
            Assert.Equal(9, _f.Send(Telemetry, "LogEnforcedFullPackageEvent", TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedInSid)).ErrorCode);
        }

        [Fact]
        public void LogPrioritizedEventIsPostedAtOnceAndStoredAsSent()
        {
            var name = NewName();

            Assert.Equal(0, _f.Send(Telemetry, "LogPrioritizedEvent", TelemetryAddinFixture.Event(name, TelemetryAddinFixture.OptedInSid)).ErrorCode);
            Assert.Contains(_f.Posts, post => post.Contains(name));
            Assert.NotNull(Assert.Single(_f.Rows(Normal, name))[0]);
        }

        [Fact]
        public void LogCompositedEventStoresEachValidItemAndSkipsTheRest()
        {
            var name = NewName();
            var batch = "{\"AppKey\":\"K1\",\"AppName\":\"App1\",\"AppVersion\":\"1\",\"SID\":\"S-1-5-18\",\"EventData\":[" +
                        $"{{\"EventType\":0,\"EventName\":\"{name}\",\"EData\":{{\"x\":1}}}},{{\"EventType\":0,\"EData\":\"unnamed\"}}]}}";

            Assert.Equal(0, _f.Send(Telemetry, "LogCompositedEvent", batch).ErrorCode);
            Assert.Single(_f.Rows(Normal, name));
        }

        [Fact]
        public void ActiveUploadingSendsStoredEventsAndCountsAFailedSend()
        {
            string failed = NewName(), sent = NewName();
            _f.ServerStatus = 500;
            _f.Send(Telemetry, "LogEvent", TelemetryAddinFixture.Event(failed, TelemetryAddinFixture.OptedInSid));
            Assert.Equal(0, _f.Send(Telemetry, "ActiveUploading", "").ErrorCode);
            Assert.True(TelemetryAddinFixture.WaitFor(() => _f.Rows(Normal, failed)[0][1] != "0"));
            Assert.Null(_f.Rows(Normal, failed)[0][0]);

            _f.ServerStatus = 200;
            _f.Send(Telemetry, "LogEvent", TelemetryAddinFixture.Event(sent, TelemetryAddinFixture.OptedInSid));
            _f.Send(Telemetry, "ActiveUploading", "");
            Assert.True(TelemetryAddinFixture.WaitFor(() => _f.Rows(Normal, sent)[0][0] != null && _f.Rows(Normal, failed)[0][0] != null));
            Assert.Contains(_f.Posts, post => post.Contains(sent) && post.Contains(failed));
        }

        [Fact]
        public void GetMetricsSettingsAnswersTheOobeChoiceAndTheWelcomeChoice()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "OOBE", "Info");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "userchoices.xml"),
                "<oobe><oemdata><checkbox3><value>False</value></checkbox3><checkbox2><value>true</value></checkbox2></oemdata></oobe>");
            try
            {
                var response = _f.Send(Telemetry, "Get-MetricsSettings", "");

                Assert.Equal(0, response.ErrorCode);
                var payload = JObject.Parse(response.Payload);
                Assert.Equal("Disabled", (string)payload["deviceMetricsSettings"]);
                Assert.Equal("NotSet", (string)payload["freMetricsSettings"]);
            }
            finally
            {
                File.Delete(Path.Combine(folder, "userchoices.xml"));
            }
        }

        [Fact]
        public void AppMetricCollectionSettingIsWrittenAndReadBack()
        {
            const string app = "{\"lang\":\"en\",\"app\":{\"id\":\"com.evritra.companion\",\"metricCollectionState\":\"STATE\"}}";
            foreach (var state in new[] { "off", "on" })
            {
                Assert.Equal(0, _f.Send("MetricPreferences", "Set-AppMetricCollectionSettings", app.Replace("STATE", state)).ErrorCode);
                var read = _f.Send("MetricPreferences", "Get-AppMetricCollectionSetting", app.Replace("STATE", ""));
                Assert.Equal(state, (string)JObject.Parse(read.Payload)["app"]["metricCollectionState"]);
            }

            Assert.Equal(404, _f.Send("MetricPreferences", "Get-AppMetricCollectionSetting", app.Replace("com.evritra.companion", "x")).ErrorCode);
        }

        [Fact]
        public void AnUnknownCommandAnswers404()
        {
            Assert.Equal(404, _f.Send(Telemetry, "Nope", "").ErrorCode);
        }

        [Fact]
        public void AGroupPolicyChoiceOverridesTheUserAndRulesEnforcedEvents()
        {
            var context = Ioc.AddinContext;

            Assert.False(new MetricsPolicy { UserToggle = true, GpToggle = false }.IsMetricsAllowed(context, false));
            Assert.True(new MetricsPolicy { UserToggle = false, GpToggle = true }.IsMetricsAllowed(context, false));
            Assert.True(new MetricsPolicy { UserToggle = false }.IsMetricsAllowed(context, true));
            Assert.False(new MetricsPolicy { UserToggle = true, GpToggle = false }.IsMetricsAllowed(context, true));
        }

        [Fact]
        public void TheShippedCloudSettingsLoadAndSendUploadsToThisMachine()
        {
            var context = new AddinContext { CloudSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudsettings", "GenericTelemetryAddin.json"))) };
            context.LoadSettings();

            Assert.Contains("k1-app1", context.AppWhiteList);
            Assert.StartsWith("http://127.0.0.1:", context.LudpGeoMap["*"]);
        }
    }
}
