using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Rendavan.Egather;
using Rendavan.Util;
using Xunit;

namespace Tests.Rendavan
{
    public class UtilTests
    {
        // Installers' command building: %PACKAGEPATH% is the folder the installer runs in, and
        // a command line loses its quotes so program and arguments can be split.
        [Fact]
        public void PathExpanderSubstitutesPackagePath()
        {
            string before = System.Environment.CurrentDirectory;
            string folder = Path.GetTempPath().TrimEnd('/', '\\');
            try
            {
                System.Environment.CurrentDirectory = folder;
                Assert.Equal(folder + "\\setup.exe /s", PathExpander.getExpandedPath("\"%PACKAGEPATH%setup.exe\" /s", true));
                Assert.Equal("%NOSUCHNAME%x", PathExpander.substitute("%NOSUCHNAME%x"));
            }
            finally
            {
                System.Environment.CurrentDirectory = before;
            }
        }

        [Fact]
        public void FileCrcIsCheckedWithSha256()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "package");
            try
            {
                string hash;
                using (SHA256 sha = SHA256.Create())
                {
                    hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("package"))).Replace("-", "").ToLowerInvariant();
                }
                Assert.True(StringUtil.CheckFileCRC(file, hash));
                Assert.False(StringUtil.CheckFileCRC(file, hash.Substring(0, 40)));
                Assert.False(StringUtil.CheckFileCRC(file + ".missing", hash));
                Assert.False(StringUtil.CheckFileCRC(file, null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DriverOfGatheredDeviceTellsInboxFromOem()
        {
            var devices = new List<EgatherParser.DeviceInformation>
            {
                new EgatherParser.DeviceInformation { PnPID = "PCI\\VEN_1", DriverVersion = "3.4", DriverDate = "2020-01-02", InfName = "oem3.inf" },
                new EgatherParser.DeviceInformation { PnPID = "PCI\\VEN_2", DriverVersion = "1.0", DriverDate = "2019-01-01", InfName = "hdaudio.inf" }
            };
            StringBuilder version = new StringBuilder();
            StringBuilder date = new StringBuilder();
            bool inbox = true;

            Assert.True(VersionUtilities.GetVersionAndDateByFullPnPID("pci\\ven_1", devices, version, date, ref inbox));
            Assert.Equal("3.4", version.ToString());
            Assert.Equal("2020-01-02", date.ToString());
            Assert.False(inbox);
            Assert.True(VersionUtilities.GetVersionAndDateByFullPnPID("PCI\\VEN_2", devices, version, date, ref inbox));
            Assert.True(inbox);
            Assert.False(VersionUtilities.GetVersionAndDateByFullPnPID("PCI\\VEN_3", devices, version, date, ref inbox));
        }

        // Metric events and key steps are kept one line each in the session folder.
        [Fact]
        public void MetricsAndKeyStepsAreRecorded()
        {
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.CallingInstaller);
            KeyProcessLogger.Instance.LogFailInfo("install failed", "1603");
            NewMetricCollection.Exception(new MetricEventFactory.ExceptionEventTaskParams { ExceptionInfo = "probe-" + Guid.NewGuid() });

            Assert.Contains("Fail in CallingInstaller: install failed, return code 1603", File.ReadAllText(KeyProcessLogger.Instance.LogFilePath));
            Assert.Contains("\"ExceptionInfo\":\"probe-", File.ReadAllText(NewMetricCollection.MetricsFilePath));
        }
    }
}
