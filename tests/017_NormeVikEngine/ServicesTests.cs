using System;
using System.Collections.Generic;
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.GetPreviousResult;
using NormeVik.Core.Enums;
using NormeVik.Core.Services;
using NormeVik.Engine.Services;
using NormeVik.Engine.Utils;
using Xunit;

namespace Tests.NormeVikEngine
{
    /// <summary>Settings kept in memory, as the add-in's settings store keeps them.</summary>
    internal class MemorySettings : IAddinSettingsManager
    {
        public string ClientId;
        public string Schedule;
        public string LastScanDate;
        public (int, List<string>) GetScanDates(int numberOfLogs) => (0, new List<string>());
        public void SetLastScanDate(string date) => LastScanDate = date;
        public string GetLastScanDate() => LastScanDate;
        public string GetRBSDevicesSupported() => null;
        public void SetRBSDevicesSupported(string devicesSupported) { }
        public void ClearSavedRBSDevicesSupported() { }
        public void SetScanSchedule(string scanSchedule) => Schedule = scanSchedule;
        public string GetScanSchedule() => Schedule;
        public void SetClientId(string clientId) => ClientId = clientId;
        public string GetClientId() => ClientId;
        public void SetScanDates(string scanDate, bool isValidScan) { }
        public void ClearScanSchedule() => Schedule = null;
    }

    public class ServicesTests
    {
        [Fact]
        public void BatteryHealthIsFullChargeOverDesignAndDegradedBelowEightyPercent()
        {
            Group Battery(string full) => new Group
            {
                MetaInformation = new List<InfoSummary>
                {
                    new InfoSummary { Name = "FULL_CHARGE_CAPACITY", Value = full },
                    new InfoSummary { Name = "DESIGN_CAPACITY", Value = "45 Wh" }
                }
            };
            var service = new BatteryCapacityService();

            var good = service.GetBatteryHealth(Battery("38.5 Wh"));
            var worn = service.GetBatteryHealth(Battery("30 Wh"));

            Assert.Equal("86", good[ComplementaryInformationEntryKeys.Health]);
            Assert.Equal("false", good[ComplementaryInformationEntryKeys.Degraded]);
            Assert.Equal("67", worn[ComplementaryInformationEntryKeys.Health]);
            Assert.Equal("true", worn[ComplementaryInformationEntryKeys.Degraded]);
            Assert.Null(service.GetBatteryHealth(new Group()));
        }

        [Fact]
        public void ScheduleScanProtocolFollowsTheClientSegment()
        {
            var settings = new MemorySettings { ClientId = "segmentb" };
            var service = new ProtocolService(settings);

            Assert.Equal("byo:hardware-scan-quick-schedule-scan", service.ScheduleScanProtocol());
            settings.ClientId = "SMB";
            Assert.Equal("byo:hardware-scan-quick-schedule-scan", service.ScheduleScanProtocol());
            settings.ClientId = "COMMERCIAL";
            Assert.Equal("evritra-vantage3:hardware-scan-quick-schedule-scan", service.ScheduleScanProtocol());
            settings.ClientId = "unknown";
            Assert.Equal("evritra-vantage3:hardware-scan-quick-schedule-scan", service.ScheduleScanProtocol());
        }

        [Fact]
        public void PayloadValidationRejectsWrongTypesAndUnlistedFieldsWhenAsked()
        {
            PayloadValidation.ThrowIfNotValid<GetPreviousResultRequest>("{\"numberOfLogs\":2,\"extra\":1}", true);

            Assert.Throws<Exception>(() => PayloadValidation.ThrowIfNotValid<GetPreviousResultRequest>("{\"numberOfLogs\":\"two\"}", true));
            Assert.Throws<Exception>(() => PayloadValidation.ThrowIfNotValid<GetPreviousResultRequest>("{\"numberOfLogs\":2,\"extra\":1}", false));
        }

        [Fact]
        public void AdministratorCheckAnswersNoWhenWindowsCannotNameTheUser()
        {
            // Under Mono the Windows identity has no SID, so the check ends in its own "not admin".
            Assert.False(new PrivilegeVerificationService().IsUserAdministrator());
        }
    }
}
