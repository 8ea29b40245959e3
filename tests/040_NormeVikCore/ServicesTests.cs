using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using NormeVik.Core.Constants;
using NormeVik.Core.Factories;
using NormeVik.Core.Metrics;
using NormeVik.Core.Services.FocusAssist;
using NormeVik.Core.Utils;
using NormeVik.Core.Wrapper;
using NormeVik.Core.Wrapper.Interfaces;
using Evritra.VantageService.Utilities.LogUtil;
using Xunit;
using State = NormeVik.Core.Services.FocusAssist.FocusAssistService.FocusAssistState;

namespace Tests.NormeVikCore
{
    public class ServicesTests
    {
        private sealed class FakeWnf : INtQueryWnfStateDataWrapper
        {
            public uint Status; public int Data; public uint[] SeenName;
            public uint NtQueryWnfStateData(IntPtr pStateName, IntPtr pTypeId, IntPtr pExplicitScope, out uint nChangeStamp, out IntPtr pBuffer, ref uint nBufferSize)
            {
                SeenName = new[] { (uint)Marshal.ReadInt32(pStateName), (uint)Marshal.ReadInt32(pStateName, 4) };
                nChangeStamp = 1;
                pBuffer = (IntPtr)Data;
                return Status;
            }
        }

        private sealed class FakeFocus : IFocusSessionManagerWrapper { public bool IsFocusActive { get; set; } }

        /// <summary>Focus Assist is read from the quiet-hours WNF state; a scan is postponed on its values.</summary>
        [Fact]
        public void FocusAssistStateComesFromTheQuietHoursProfile()
        {
            var wnf = new FakeWnf { Data = 2 };
            var service = new FocusAssistService(wnf, new FakeFocus { IsFocusActive = true });

            Assert.Equal(State.AlarmsOnly, service.GetFocusAssistState());
            Assert.Equal(new uint[] { 0xA3BF1C75, 0x0D83063E }, wnf.SeenName);
            Assert.True(service.IsFocusModeActive());

            wnf.Data = 7;
            Assert.Equal(State.Failed, service.GetFocusAssistState());
            wnf.Data = 1; wnf.Status = 0xC0000225;
            Assert.Equal(State.Failed, service.GetFocusAssistState());
        }

        /// <summary>Where the native query and the shell focus session do not exist, nothing is postponed.</summary>
        [Fact]
        public void WithoutTheWindowsShellFocusIsNotSupportedAndOff()
        {
            var service = new FocusAssistService();
            Assert.Equal(State.NotSupported, service.GetFocusAssistState());
            Assert.False(service.IsFocusModeActive());
        }

        private sealed class FakeTelemetry : ITelemetryLoggerWrapper
        {
            public readonly List<(string, object)> Events = new List<(string, object)>();
            public bool Fail;
            public void LogEvent(string eventName, object eData)
            {
                if (Fail) throw new InvalidOperationException("offline");
                Events.Add((eventName, eData));
            }
        }

        /// <summary>A metric is handed to telemetry, and a telemetry failure does not reach the caller.</summary>
        [Fact]
        public void MetricsAreSentAndTelemetryFailuresStayInside()
        {
            var telemetry = new FakeTelemetry();
            IMetricsRecorder recorder = new MetricsRecorder(telemetry);

            var sent = recorder.SendTaskActionMetricsData("LdeApiServer.UAC.Status", "Denied", "1", null, "0");
            recorder.SendGenericActionMetricsData("ReportaddinDAU", "AddinStart");

            Assert.Equal(("TaskAction", (object)sent), telemetry.Events[0]);
            Assert.Equal("Denied", sent.TaskResult);
            Assert.Equal("GenericAction", telemetry.Events[1].Item1);
            telemetry.Fail = true;
            Assert.Equal("x", recorder.SendGenericActionMetricsData("x", "y").TaskName);
        }

        /// <summary>Each line names the class and the member that logged it.</summary>
        [Fact]
        public void LoggerFactoryTagsLinesWithClassAndMember()
        {
            LoggerFactory.Info<ServicesTests>("hello from 040");
            LoggerFactory.Trace<ServicesTests>(request: "req 040", recentMethodName: "Mapper");
            string log = File.ReadAllText(Logger.LogFile);
            Assert.Contains("[ServicesTests::LoggerFactoryTagsLinesWithClassAndMember] - hello from 040", log);
            Assert.Contains("[ServicesTests::Mapper] - req 040", log);
        }

        /// <summary>Engine logs go under the machine-wide and the user's app data, in the add-in's LDE folder.</summary>
        [Fact]
        public void LogFoldersEndInTheAddinLdeFolder()
        {
            string suffix = Path.Combine("Evritra", "Vantage", "AddinData", "NormeVik", "LDE");
            Assert.EndsWith(suffix, LogConstants.SystemOrAdminLogsDir);
            Assert.EndsWith(suffix, LogConstants.UserLogsDir);
        }

        [Fact]
        public void ProcessWrapperWaitsForTheProcessAndRefusesNone()
        {
            var process = Process.Start(new ProcessStartInfo("sh", "-c \"exit 3\"") { UseShellExecute = false });
            using (var wrapper = new ProcessWrapper(process))
                wrapper.WaitForExit();
            Assert.Throws<ArgumentNullException>(() => new ProcessWrapper(null));
        }

        /// <summary>Schedule dates clamp to the month's last day; bad timestamps give an empty text.</summary>
        [Fact]
        public void DateHelpersClampDaysAndTolerateBadInput()
        {
            Assert.Equal(new DateTime(2023, 2, 28, 21, 30, 0), CustomDateTime.Create(2023, 2, 31, "09:30 PM"));
            Assert.Equal(new DateTime(2024, 2, 29, 9, 5, 0), CustomDateTime.Create(2024, 2, 30, "09:05 AM"));
            Assert.Equal("2021-03-04", DateUtils.FormatTimestamp("20210304T050607", MapperConstants.ISO_8601_DATE_FORMAT_WITHOUT_SEPARATOR, "yyyy-MM-dd"));
            Assert.Equal(string.Empty, DateUtils.FormatTimestamp("not a date", "yyyyMMdd", "yyyy"));
            Assert.Equal("a/b/", "a/b ".AddTrailingDirectorySeparator());
        }
    }
}
