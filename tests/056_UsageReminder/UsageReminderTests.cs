using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Stubs.Servers;
using UsageReminder;
using UsageReminder.Services;
using UsageReminder.Services.Providers;
using UsageReminder.Utilities;
using Xunit;

namespace Tests.UsageReminder
{
    public class UsageReminderTests
    {
        private const string Reminders = UsageReminderFixture.AddinData + @"\TalviRio\UsageReminder";

        private static Event Action(string id, string arguments)
        {
            return new Event { Name = "Notification", EventArgs = JsonConvert.SerializeObject(new { NotificationID = id, NotificationArguments = arguments }) };
        }

        private static List<string> QueuedToasts(UsageReminderFixture machine)
        {
            return machine.Requests.Where(r => (string)r["Command"] == "Queue-Message")
                .Select(r => (string)Newtonsoft.Json.Linq.JObject.Parse((string)r["Payload"])["id"]).ToList();
        }

        [Fact]
        public async Task DailyEvent_UserAwayTwentyDays_QueuesWhatsNewAndPrivacyToastsAndCountsThem()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.CheckWhatsNew.IsEnabled"] = "true" };
            using (var machine = new UsageReminderFixture(settings))
            {
                File.WriteAllText(machine.LocalState + @"\AppState.xml",
                    "<AppState><DateOfLastRun>" + DateTime.Now.AddDays(-20).ToString("yyyy-MM-ddTHH:mm:ss") + "</DateOfLastRun></AppState>");

                await new UsageReminderRequestResponder().RespondToDailyEventAsync();

                Assert.Equal(new[] { "5D21065F-4221-40FF-8EA2-657E6CD30762", "D971231A-2525-45DB-8372-5A2AFFD024E3" }, QueuedToasts(machine));
                Assert.Equal("1", UsageReminderFixture.Read(Reminders, "CheckWhatsNew"));
                Assert.NotNull(UsageReminderFixture.Read(Reminders + @"\Privacy", "PrivacyCalculateNotifiedDate"));
            }
        }

        private static async Task<string> Shown(PrivacyProvider provider)
        {
            var notification = (await provider.GetNotificationsAsync()).Single();
            ToastMessageSender.SendNotification(notification);
            return notification.Id;
        }

        [Fact]
        public async Task DailyEvent_ToastsRefused_CountersStayUnchanged()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.CheckWhatsNew.IsEnabled"] = "true", ["TalviRio.Notifications.Survey"] = "{\"npsId\":\"NPS-1\",\"days\":30}" };
            using (var machine = new UsageReminderFixture(settings))
            {
                machine.Answer = request => "{\"result\":\"Fail\",\"description\":\"Can not find the message\"}";
                File.WriteAllText(machine.LocalState + @"\AppState.xml",
                    "<AppState><DateOfLastRun>" + DateTime.Now.AddDays(-20).ToString("yyyy-MM-ddTHH:mm:ss") + "</DateOfLastRun></AppState>");

                await new UsageReminderRequestResponder().RespondToDailyEventAsync();
                await new SurveyResponder().RespondToDailyEventAsync();

                Assert.Equal(3, QueuedToasts(machine).Count);
                Assert.Null(UsageReminderFixture.Read(Reminders, "CheckWhatsNew"));
                Assert.Null(UsageReminderFixture.Read(Reminders + @"\Privacy", "PrivacyCalculateNotifiedDate"));
                Assert.Null(new SurveyRegistryAgent().GetSendTime("NPS-1"));
            }
        }

        [Fact]
        public async Task DailyEvent_UserSeenYesterday_QueuesOnlyPrivacyToast()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.CheckWhatsNew.IsEnabled"] = "true" };
            using (var machine = new UsageReminderFixture(settings))
            {
                File.WriteAllText(machine.LocalState + @"\AppState.xml",
                    "<AppState><DateOfLastRun>" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss") + "</DateOfLastRun></AppState>");

                await new UsageReminderRequestResponder().RespondToDailyEventAsync();

                Assert.Equal(new[] { "D971231A-2525-45DB-8372-5A2AFFD024E3" }, QueuedToasts(machine));
            }
        }

        [Fact]
        public async Task PrivacyReminders_OnePerRun_RemindLaterBringsOneBackAfterAWeek()
        {
            using (var machine = new UsageReminderFixture(new Dictionary<string, string>()))
            {
                var provider = new PrivacyProvider();
                Assert.Equal("D971231A-2525-45DB-8372-5A2AFFD024E3", await Shown(provider));
                Assert.Equal("DF7DC35F-32E6-4CCD-8962-8DB854A76EF2", await Shown(provider));

                // The user asks to be reminded of the score; a week later it comes back first.
                await new NotificationResponderAgent().HandleNotificationAsync(Action("D971231A-2525-45DB-8372-5A2AFFD024E3", "choice=remind"));
                Assert.Equal("1", UsageReminderFixture.Read(Reminders + @"\Privacy", "PrivacyCalculateReminderLaterCount"));
                Assert.Equal("863A8C52-30EB-4BEA-8B40-5DBCD354FDFA", await Shown(provider));
                new PrivacyRegistryAgent().SetRegistryValues("PrivacyCalculateNotifiedDate", DateTime.Now.AddDays(-8).ToString("yyyy-MM-ddTHH:mm:ss"));
                Assert.Equal("D971231A-2525-45DB-8372-5A2AFFD024E3", await Shown(provider));
            }
        }

        [Fact]
        public async Task Warranty_ExpiringIn45Days_ToastsOnceWithDaysAndAdvancesInterval()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.Warranty.Intervals"] = "30,90,60" };
            using (var machine = new UsageReminderFixture(settings))
            using (var server = new LocalWebServer(Path.Combine(machine.Root, "web")))
            {
                settings["TalviRio.Notifications.Warranty.ServiceUrl"] = server.BaseUrl;
                File.WriteAllText(Path.Combine(machine.Root, @"Evritra\ImController\shared\MachineInformation.xml"),
                    "<MachineInformation><SerialNumber>PF1</SerialNumber></MachineInformation>");
                Directory.CreateDirectory(Path.Combine(server.Root, "warranty"));
                File.WriteAllText(Path.Combine(server.Root, "warranty", "PF1"), JsonConvert.SerializeObject(new
                {
                    warranties = new[] { new { type = "Base", start = DateTime.Now.AddYears(-1), end = DateTime.Now.AddDays(45.2) } }
                }));

                var notification = (await new WarrantyProvider().GetNotificationsAsync()).Single();
                Assert.Equal("45", notification.Resources["%days%"]);
                Assert.Equal("60", UsageReminderFixture.Read(Reminders + @"\Warranty", "LastDisplayInterval"));
                Assert.Empty(await new WarrantyProvider().GetNotificationsAsync());
            }
        }

        [Fact]
        public async Task Warranty_LastShownAt90_MachineOffThrough60To30_ToastsAt20DaysAndStores30()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.Warranty.Intervals"] = "90,60,30" };
            using (var machine = new UsageReminderFixture(settings))
            using (var server = new LocalWebServer(Path.Combine(machine.Root, "web")))
            {
                settings["TalviRio.Notifications.Warranty.ServiceUrl"] = server.BaseUrl;
                File.WriteAllText(Path.Combine(machine.Root, @"Evritra\ImController\shared\MachineInformation.xml"),
                    "<MachineInformation><SerialNumber>PF3</SerialNumber></MachineInformation>");
                Directory.CreateDirectory(Path.Combine(server.Root, "warranty"));
                File.WriteAllText(Path.Combine(server.Root, "warranty", "PF3"), JsonConvert.SerializeObject(new
                {
                    warranties = new[] { new { type = "Base", start = DateTime.Now.AddYears(-1), end = DateTime.Now.AddDays(20.2) } }
                }));
                new WarrantyRegistryAgent().SetRegistryValues("LastDisplayInterval", "90");

                Assert.Equal("20", (await new WarrantyProvider().GetNotificationsAsync()).Single().Resources["%days%"]);
                Assert.Equal("30", UsageReminderFixture.Read(Reminders + @"\Warranty", "LastDisplayInterval"));
            }
        }

        [Fact]
        public async Task Warranty_UnknownSerial_MarksCheckNotSupported_ExtendedWarranty_NoToast()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.Warranty.Intervals"] = "90,60,30" };
            using (var machine = new UsageReminderFixture(settings))
            using (var server = new LocalWebServer(Path.Combine(machine.Root, "web")))
            {
                settings["TalviRio.Notifications.Warranty.ServiceUrl"] = server.BaseUrl;
                File.WriteAllText(Path.Combine(machine.Root, @"Evritra\ImController\shared\MachineInformation.xml"),
                    "<MachineInformation><SerialNumber>PF2</SerialNumber></MachineInformation>");

                Assert.Empty(await new WarrantyProvider().GetNotificationsAsync());
                Assert.Equal("true", UsageReminderFixture.Read(Reminders + @"\Warranty", "WarrantyCheckNotSupported"));

                Registry.CurrentUser.DeleteSubKeyTree(Reminders + @"\Warranty");
                Directory.CreateDirectory(Path.Combine(server.Root, "warranty"));
                File.WriteAllText(Path.Combine(server.Root, "warranty", "PF2"), JsonConvert.SerializeObject(new
                {
                    warranties = new[]
                    {
                        new { type = "Base", start = DateTime.Now.AddYears(-1), end = DateTime.Now.AddDays(40) },
                        new { type = "Extended", start = DateTime.Now.AddDays(41), end = DateTime.Now.AddYears(2) }
                    }
                }));
                Assert.Empty(await new WarrantyProvider().GetNotificationsAsync());
                Assert.Equal("true", UsageReminderFixture.Read(Reminders + @"\Warranty", "isWarrantyExtended"));
            }
        }

        [Fact]
        public async Task MetricsToasts_DeviceMetricsReported_QueuesBothAndAgreeTurnsMetricsOn()
        {
            using (var machine = new UsageReminderFixture(new Dictionary<string, string>()))
            {
                await new MetricsToastResponder().RespondToDailyEventAsync();
                Assert.Equal(new[] { MetricsToastResponder.VantageMetricsToastMsgId, MetricsToastResponder.DeviceMetricsToastMsgId }, QueuedToasts(machine));

                await new NotificationResponderAgent().HandleNotificationAsync(Action(MetricsToastResponder.DeviceMetricsToastMsgId, "choice=agree"));
                Assert.Equal("1", UsageReminderFixture.Read(@"SOFTWARE\Evritra\Metrics", "com.evritra.companion"));
            }
        }

        [Fact]
        public async Task ToolbarToast_NeverShow_StopsTheToast_NotNow_KeepsIt()
        {
            using (new UsageReminderFixture(new Dictionary<string, string>()))
            {
                await new NotificationResponderAgent().HandleNotificationAsync(Action("B5E6ED0C-3AE8-4435-B6F1-596F946450B6", "choice=notnow"));
                Assert.Equal("1", UsageReminderFixture.Read(@"Software\Evritra\BatteryGaugeToast", "DisplayTimes"));
                await new NotificationResponderAgent().HandleNotificationAsync(Action("b5e6ed0c-3ae8-4435-b6f1-596f946450b6", "choice=nevershow"));
                Assert.Equal("4", UsageReminderFixture.Read(@"Software\Evritra\BatteryGaugeToast", "DisplayTimes"));
            }
        }

        [Fact]
        public async Task Survey_SentOnceInItsPeriod_NotAfterTheUserActs()
        {
            var settings = new Dictionary<string, string> { ["TalviRio.Notifications.Survey"] = "{\"npsId\":\"NPS-1\",\"days\":30}" };
            using (var machine = new UsageReminderFixture(settings))
            {
                await new SurveyResponder().RespondToDailyEventAsync();
                await new SurveyResponder().RespondToDailyEventAsync();
                Assert.Equal(new[] { "NPS-1" }, QueuedToasts(machine));

                new SurveyRegistryAgent().SetSendTime("NPS-1", DateTime.Now.AddDays(-31));
                await new NotificationResponderAgent().HandleNotificationAsync(Action("NPS-1", "choice=later"));
                await new SurveyResponder().RespondToDailyEventAsync();
                Assert.Single(QueuedToasts(machine));
            }
        }

        [Fact]
        public void PolicyValue_BlocksEveryReminder()
        {
            using (new UsageReminderFixture(new Dictionary<string, string>()))
            {
                const string policy = @"SOFTWARE\Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";
                Assert.True(new NotificationManager().ShouldRun());
                using (var key = Registry.LocalMachine.CreateSubKey(policy))
                {
                    key.SetValue("AnyFeature", "0");
                }
                try
                {
                    Assert.False(new NotificationManager().ShouldRun());
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(policy);
                }
            }
        }

        [Fact]
        public void NewContainer_IsSeededFromLegacyPluginData()
        {
            using (new UsageReminderFixture(new Dictionary<string, string>()))
            {
                using (var legacy = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Evritra\ImController\PluginData\EvritraCompanionAppPlugin\UsageReminder\Alexa"))
                {
                    legacy.SetValue("AlexaLastToastedDate", "2020-01-01");
                }

                Assert.Equal("2020-01-01", new AlexaRegistryAgent().GetRegistryValue("AlexaLastToastedDate"));
                Assert.Equal(string.Empty, new AlexaRegistryAgent().GetRegistryValue("Missing"));
            }
        }

        [Fact]
        public async Task NotificationEvent_WithoutArguments_IsRefused()
        {
            await Assert.ThrowsAsync<ArgumentNullException>(() => new NotificationResponderAgent().HandleNotificationAsync(new Event { Name = "Notification" }));
            Assert.Equal(string.Empty, AddinSettingsAgent.GetSettings("TalviRio.NoSuchSetting"));
        }
    }
}
