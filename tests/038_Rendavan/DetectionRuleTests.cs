using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Gur;
using Xunit;

namespace Tests.Rendavan
{
    public class DetectionRuleTests
    {
        private const string Key = @"Software\RendavanH8\App";

        private static Update Package(string id, string name, string rules)
        {
            string xml = "<Package id='" + id + "' name='" + name + "' version='1.0'>" +
                "<Title default='EN'><Desc id='EN'>App</Desc></Title>" + rules +
                "<Install type='CMD' default='EN' rc='0'><Cmdline id='EN'>setup.exe /s</Cmdline></Install>" +
                "<Files><Installer><File><Name>setup.exe</Name><CRC>AB</CRC><Size>10</Size></File></Installer></Files></Package>";
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                Update update = new Update(Path.Combine("repo", id, id + ".xml"), stream);
                update.LocalPath = Path.GetTempPath();
                return update;
            }
        }

        // The detection job: DetectInstall and Dependencies rules run on this system (registry,
        // files) and on the other candidate packages (coreqs).
        [Fact]
        public void RulesDecideInstalledAndApplicable()
        {
            string file = Path.GetTempFileName();
            Update coreq = Package("pkgB", "PKGB", "");
            Update update = Package("pkgA", "PKGA",
                "<DetectInstall><_RegistryKey><Key>HKEY_CURRENT_USER\\" + Key + "</Key></_RegistryKey></DetectInstall>" +
                "<Dependencies><And><_FileExists>" + file + "</_FileExists><_Coreq name='pkgb'><Version>1.0^</Version></_Coreq></And></Dependencies>");
            GUR2.CandidateUpdates = new[] { coreq, update };
            try
            {
                update.LoadUpdateDetector(false);
                Assert.False(update.Detector.DetectInstalled);
                Assert.True(update.Detector.DetectDependence);
                Assert.Same(coreq, update.Detector.CoreqUpdates[0]);
                Assert.Same(update, coreq.Detector.ChildUpdates[0]);

                Registry.CurrentUser.CreateSubKey(Key).Dispose();
                File.Delete(file);
                Update again = update.CloneUpdate();
                again.LoadUpdateDetector(false);
                Assert.True(again.Detector.DetectInstalled);
                Assert.False(again.Detector.DetectDependence);
            }
            finally
            {
                GUR2.CandidateUpdates = null;
                File.Delete(file);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\RendavanH8", false);
            }
        }

        // Or needs one rule, Not none; a coreq missing from the candidates fails.
        [Fact]
        public void LogicalRulesAndMissingCoreq()
        {
            Update update = Package("pkgC", "PKGC",
                "<DetectInstall><Not><_FileExists>/no/such/file</_FileExists></Not></DetectInstall>" +
                "<Dependencies><Or><_FileExists>/no/such/file</_FileExists><_Coreq name='absent'><Version>1.0^</Version></_Coreq></Or></Dependencies>");
            GUR2.CandidateUpdates = new Update[0];
            try
            {
                update.LoadUpdateDetector(false);
                Assert.True(update.Detector.DetectInstalled);
                Assert.False(update.Detector.DetectDependence);
            }
            finally
            {
                GUR2.CandidateUpdates = null;
            }
        }

        // A rule that runs a tool (optical drive) as a standard user, with no helper to answer:
        // the wait ends at the executor's timeout and the rule fails.
        [Fact]
        public void ToolRuleWithoutHelperStopsAtTheTimeout()
        {
            var timeout = typeof(global::Rendavan.Engine.UserProcessExecutor).GetField("timeout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object saved = timeout.GetValue(null);
            timeout.SetValue(null, 1000L);
            Directory.CreateDirectory(global::Rendavan.Environment.EnvironmentManager.GetAppDataFolder());
            Update update = Package("pkgD", "PKGD", "<DetectInstall><_OpticalDriveDetection><Type>DVD-ROM</Type></_OpticalDriveDetection></DetectInstall>");
            try
            {
                Assert.True(Task.Run(() => update.LoadUpdateDetector(false)).Wait(TimeSpan.FromSeconds(20)));
                Assert.False(update.Detector.DetectInstalled);
            }
            finally
            {
                timeout.SetValue(null, saved);
            }
        }
    }
}
