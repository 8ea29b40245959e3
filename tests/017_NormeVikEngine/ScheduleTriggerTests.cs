using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using NormeVik.Core.Enums;
using NormeVik.Core.Wrapper.Interfaces;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.Services;
using Xunit;

namespace Tests.NormeVikEngine
{
    public class ScheduleTriggerTests
    {
        internal class FixedClock : IDateTimeWrapper
        {
            public DateTime Now { get; set; }
        }

        internal class FixedUser : IWindowsIdentityProvider
        {
            public string GetCurrentUserSid() => "S-1-5-21-1-2-3-1001";
        }

        internal static ScheduleScanTrigger Trigger(DateTime now) =>
            new ScheduleScanTrigger(new FixedClock { Now = now }, new FixedUser(), @"C:\Evritra\ScheduleEventAction.exe");

        [Fact]
        public void MonthlyTriggerOnEveryMonthNamesTheTwelveMonthsOnly()
        {
            XElement trigger = Trigger(DateTime.Now).CreateMonthlyTrigger(new DateTime(2025, 3, 5, 9, 30, 0), new[] { 5 });

            string[] months = trigger.Descendants("Months").Elements().Select(e => e.Name.LocalName).ToArray();
            Assert.Equal(Enumerable.Range(1, 12).Select(m => new DateTime(2025, m, 1).ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture)), months);
            Assert.Equal("2025-03-05T09:30:00", trigger.Element("StartBoundary").Value);
        }

        [Fact]
        public void TaskXmlRunsTheActionAsTheUserWhenIdleAndOnPower()
        {
            var scanTrigger = Trigger(new DateTime(2025, 3, 1));
            ScheduleTrigger trigger = scanTrigger.CreateXmlTrigger(
                new List<XElement> { scanTrigger.CreateWeeklyTrigger(new DateTime(2025, 3, 3, 21, 0, 0), 1, DaysOfWeek.Monday) },
                ScheduleType.Updates);

            XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            XDocument task = XDocument.Parse(trigger.TriggerXml);
            Assert.Equal(ScheduleTypes.Weekly, trigger.Type);
            Assert.Equal(new DateTime(2025, 3, 10, 21, 0, 0), trigger.NextRunAfter(new DateTime(2025, 3, 3, 22, 0, 0)));
            Assert.Equal(@"\Evritra\Vantage\Schedule\GarneVel.HardwareScan.SScanNoToast", task.Descendants(ns + "URI").Single().Value);
            Assert.Equal("S-1-5-21-1-2-3-1001", task.Descendants(ns + "UserId").Single().Value);
            Assert.Equal("LeastPrivilege", task.Descendants(ns + "RunLevel").Single().Value);
            Assert.Equal("true", task.Descendants(ns + "RunOnlyIfIdle").Single().Value);
            Assert.Equal("true", task.Descendants(ns + "DisallowStartIfOnBatteries").Single().Value);
            Assert.Equal("P3D", task.Descendants(ns + "ExecutionTimeLimit").Single().Value);
            Assert.Equal("GarneVel.HardwareScan.SScanNoToast", task.Descendants(ns + "Arguments").Single().Value);
        }
    }
}
