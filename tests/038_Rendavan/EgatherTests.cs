using System.IO;
using Rendavan.Egather;
using Rendavan.Gur;
using Xunit;

namespace Tests.Rendavan
{
    public class EgatherTests
    {
        // The gathering job: the executor runs the gatherer with its arguments and parses the
        // XML file it leaves under session\egather.
        [Fact]
        public void MinimalGatherIsRunAndParsed()
        {
            EgatherParser parser = EgatherManager.EgatherMinimal;

            Assert.NotNull(parser);
            Assert.True(File.Exists(EgatherExecutor.egatherPath + "sysrecomin.XML"));
            Assert.Contains(parser.CPUAddressWidth, new[] { "32", "64" });
            Assert.NotEmpty(parser.OS);
            Assert.Empty(parser.DriverInfo);
        }

        [Fact]
        public void ParserReadsDevicesDrviersAndDisks()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<SystemInfo><OS>WIN10</OS><PnPIDs><PnPID>PCI\\VEN_1</PnPID></PnPIDs>" +
                "<Drivers><Driver ServiceName='audio' ServiceVersion='1.2' ServiceDate='03/05/2019 10:00:00' DriverPath='a.sys'/></Drivers>" +
                "<Devices><Device PnPID='PCI\\VEN_1' DriverVersion='3.4' DriverDate='2020-01-02' InfName='oem3.inf'/></Devices>" +
                "<Disks><Disk Model='SSD1' Firmware='F1'/></Disks></SystemInfo>");
            try
            {
                EgatherParser parser = new EgatherParser(file);

                Assert.Equal("WIN10", parser.OS);
                Assert.Equal(new[] { "PCI\\VEN_1" }, parser.PnPIDs);
                Assert.Equal("1.2", parser.DriverInfo[0].ServiceVersion);
                Assert.Equal("3.4", parser.DeviceInformationList[0].DriverVersion);
                Assert.Equal("F1", parser.DiskModelFirmware["SSD1"]);
                Assert.Equal(string.Empty, parser.MTM);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A driver dated after the rule's date passes; the time after the date part is ignored.
        [Fact]
        public void DriverServiceDateWithShortMonthAndDay()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<SystemInfo><Drivers><Driver ServiceName='audio' ServiceVersion='1.2' ServiceDate='3/5/2019 10:00:00' DriverPath='a.sys'/></Drivers></SystemInfo>");
            try
            {
                EgatherDetectionMethods methods = new EgatherDetectionMethods(new EgatherParser(file));

                Assert.True(methods.EvalDriverByServiceNameByVersion("audio", "1.2", "2019-03-01"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
