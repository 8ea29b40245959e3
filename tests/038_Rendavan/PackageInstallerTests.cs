using System;
using System.IO;
using System.Text;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.GenericPackageInstaller;
using Xunit;

namespace Tests.Rendavan
{
    public class PackageInstallerTests
    {
        private static Update Package(string id, string type, string command)
        {
            string xml = "<Package id='" + id + "' name='" + id + "' version='1.0'>" +
                "<Title default='EN'><Desc id='EN'>App</Desc></Title>" +
                "<Install type='" + type + "' default='EN' rc='0'><Cmdline id='EN'>" + command + "</Cmdline></Install>" +
                "<Files><Installer><File><Name>setup.exe</Name><CRC>AB</CRC><Size>10</Size></File></Installer></Files></Package>";
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                Update update = new Update(Path.Combine("repo", id, id + ".xml"), stream);
                update.LocalPath = Path.GetTempPath();
                return update;
            }
        }

        // The install job: the factory picks the installer by type, the command installer splits
        // the command line and checks the installer's signature first; an unsigned file stops
        // the install with code 1000 and the package is listed as failing its signature.
        [Fact]
        public void CommandInstallStopsAtAnUntrustedInstaller()
        {
            string setup = Path.Combine(Path.GetTempPath(), "h8setup.exe");
            File.WriteAllText(setup, "MZ");
            try
            {
                Update update = Package("h8cmd", "CMD", setup + " /s /v");
                GenericPackageInstaller installer = GenericPackageInstallerFactory.GetInstaller(update);
                int rc = 0;

                Assert.IsType<CmdInstaller>(installer);
                Assert.False(installer.InstallUpdate(ref rc));
                Assert.Equal(1000, rc);
                Assert.Contains("h8cmd", EnvironmentManager.UpdatesSignatureFailed);
            }
            finally
            {
                File.Delete(setup);
            }
        }

        private class MsiProbe : CmdInstaller
        {
            public MsiProbe(Update update) : base(update) { }
            public string Arguments { get { return args; } }
        }

        // An msiexec command is run from system32; its properties keep their case.
        [Fact]
        public void MsiexecCommandKeepsItsPropertiesCase()
        {
            string windir = System.Environment.GetEnvironmentVariable("WINDIR");
            System.Environment.SetEnvironmentVariable("WINDIR", @"C:\Windows");
            try
            {
                MsiProbe installer = new MsiProbe(Package("h8msi", "CMD", "msiexec /i App.msi ADDLOCAL=Core /qn"));
                int rc = 0;

                Assert.False(installer.InstallUpdate(ref rc));
                Assert.Contains("ADDLOCAL=Core", installer.Arguments);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("WINDIR", windir);
            }
        }

        [Fact]
        public void FactoryFollowsTheInstallType()
        {
            Assert.IsType<ShellInstaller>(GenericPackageInstallerFactory.GetInstaller(Package("h8sh", "Shell", "run.cmd")));
            Assert.IsType<InfInstaller>(GenericPackageInstallerFactory.GetInstaller(Package("h8inf", "Inf", "a.inf")));
        }

        // The program ends at the first word ending in .exe/.cmd/.bat/.msi/.msu, blanks included;
        // arguments keep their leading blank.
        [Theory]
        [InlineData(@"C:\Program Files\App\setup.exe /s /v", @"C:\Program Files\App\setup.exe", " /s /v")]
        [InlineData("install.bat", "install.bat", null)]
        public void CommandLineSplitsIntoProgramAndArguments(string line, string program, string arguments)
        {
            string cmd = "", args = "";
            GenericPackageInstaller.GetCmdArgs(line, ref cmd, ref args);

            Assert.Equal(program, cmd);
            Assert.Equal(arguments, args);
        }
    }
}
