using System;
using System.Linq;
using System.Xml.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using NormeVik.Core.Services.FocusAssist;
using NormeVik.Core.Wrapper;
using NormeVik.Engine.Services;
using Newtonsoft.Json;
using Xunit;

namespace Tests.NormeVikEngine
{
    // The add-in's name is process-wide, and the NormeVik add-in's tests (033) read schedules under
    // whichever is set: these run apart from them and leave no schedule behind.
    [Collection("EVRITRA_RPC_PORT")]
    public class ScheduleScanServiceTests : IDisposable
    {
        private class Windows : IWindowsInfo
        {
            public string CurrentLocale => "en";
            public string CurrentGeo => "US";
            public string OsName => "Windows";
            public string OsFullVersion { get; set; }
            public bool IsSMode => false;
            public string OsSku => "win11";
            public string OsBitness => "64";
            public System.DateTime FirstRunDate => System.DateTime.MinValue;
        }

        private class Focus : IFocusAssistService
        {
            public FocusAssistService.FocusAssistState State;
            public FocusAssistService.FocusAssistState GetFocusAssistState() => State;
            public bool IsFocusModeActive() => false;
        }

        private readonly MemorySettings _settings = new MemorySettings();

        public ScheduleScanServiceTests()
        {
            // The add-in's name decides where the event hub keeps its subscriptions.
            // A name of its own, so that no other test's subscriptions are there.
            AddinEnvironment.Setup("NormeVik.Tests017." + Guid.NewGuid().ToString("N"));
            Dispose();
        }

        public void Dispose()
        {
            foreach (ScheduleType type in Enum.GetValues(typeof(ScheduleType)))
            {
                EventHelper.UnRegisterScheduleEvent(type.ToTaskSchedulerName());
            }
        }

        private ScheduleScanService Service(string osVersion = "10.0.22631.0", FocusAssistService.FocusAssistState focus = FocusAssistService.FocusAssistState.Off)
        {
            var clock = new DateTimeWrapper();
            var trigger = new ScheduleScanTrigger(clock, new ScheduleTriggerTests.FixedUser(), "ScheduleEventAction.exe");
            return new ScheduleScanService(new EventHelperWrapper(), _settings, new ProtocolService(_settings), new Focus { State = focus },
                new Windows { OsFullVersion = osVersion }, null, clock, new ScheduleScanSubArgs(clock, trigger));
        }

        [Fact]
        public void WeeklyScheduleIsRegisteredReadAndDeleted()
        {
            var service = Service();
            DateTime now = DateTime.Now;
            DateTime next = now.Date.AddDays(((int)DayOfWeek.Wednesday - (int)now.DayOfWeek + 7) % 7).AddHours(23).AddMinutes(45);
            if (next <= now) next = next.AddDays(7);
            string create = "{\"scheduleType\":0,\"intervalFrequency\":1,\"dayOfWeek\":3,\"periodOfDay\":1,\"executionTime\":\"11:45\"}";

            Assert.True(JsonConvert.DeserializeObject<CreateScheduleScanResponse>(service.CreateScheduleScan(create)).Success);
            var info = JsonConvert.DeserializeObject<GetScheduleScanResponse>(service.GetScheduleScanInfo("{\"scheduleType\":0}"));
            Assert.Equal(next, info.NextRunTime);
            Assert.Equal(ScheduleScanDaysOfWeek.Wednesday, info.Information.DayOfWeek);

            Assert.True(JsonConvert.DeserializeObject<DeleteScheduleScanResponse>(service.DeleteScheduleScan("{\"scheduleType\":0}")).Success);
            Assert.Equal(DateTime.MinValue, EventHelper.GetNextRunTime(ScheduleType.Basic.ToTaskSchedulerName()));
            Assert.Null(_settings.Schedule);
            Assert.Throws<Exception>(() => service.CreateScheduleScan("{\"scheduleType\":\"soon\"}"));
        }

        [Fact]
        public void UpdatesScanIsPostponedAnHourWhileDoNotDisturbIsOn()
        {
            Service("10.0.26200.1", FocusAssistService.FocusAssistState.PriorityOnly).TriggerScheduleScan(ScheduleType.Updates);

            DateTime next = EventHelper.GetNextRunTime(ScheduleType.TempPostpone.ToTaskSchedulerName());
            DateTime expected = DateTime.Now.AddHours(1);
            Assert.InRange(next, expected.AddMinutes(-2), expected);
            Assert.Null(_settings.Schedule);
        }

        [Fact]
        public void OldSingleTriggerMonthlyScheduleOnThe30thIsRebuilt()
        {
            var scanTrigger = new ScheduleScanTrigger(new DateTimeWrapper(), new ScheduleTriggerTests.FixedUser(), "ScheduleEventAction.exe");
            var old = scanTrigger.CreateXmlTrigger(new System.Collections.Generic.List<XElement> { scanTrigger.CreateMonthlyTrigger(new DateTime(2025, 1, 30, 20, 0, 0), new[] { 30 }) });
            EventHelper.RegisterEvent(new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = ScheduleType.Basic.ToTaskSchedulerName(), Triggers = new[] { old } } } });

            Service().CorrectPreviousMonthlySchedules();

            var stored = ScheduleSubArgs.FromJson(EventHelper.GetEventSubscription().Single().SubscriptionArgsJson).Schedules.Single().Triggers.Single();
            Assert.Equal(2, XDocument.Parse(stored.TriggerXml).Descendants().Count(e => e.Name.LocalName == "CalendarTrigger"));
            Assert.Equal(30, JsonConvert.DeserializeObject<ScheduleScanMonthRequest>(_settings.Schedule).DayOfMonth);
            Assert.Equal(new DateTime(2027, 2, 28, 20, 0, 0), stored.NextRunAfter(new DateTime(2027, 2, 1)));
        }
    }
}
