using System.IO;
using System.Text;
using Rendavan.Beans;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Tests.Rendavan
{
    public class BeansUpdateTests
    {
        private const string PackageXml =
            "<Package id='pkg1' name='PKG1' version='2.0'>" +
            "<Title default='EN'><Desc id='EN'>Audio driver</Desc><Desc id='FR'>Pilote audio</Desc></Title>" +
            "<Install type='CMD' default='EN' rc='0,3010'><Cmdline id='EN'>setup.exe /s</Cmdline><Cmdline id='FR'>setup.exe /s /fr</Cmdline></Install>" +
            "<Files><Installer><File><Name>Setup.EXE</Name><CRC>AB</CRC><Size>10</Size></File></Installer>" +
            "<Readme default='EN'><File id='EN'><Name>readme_en.txt</Name></File><File id='FR'><Name>readme_fr.txt</Name></File></Readme></Files>" +
            "</Package>";

        private static Update Load(string language)
        {
            Update.Language = language;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(PackageXml)))
            {
                Update update = new Update(Path.Combine("repo", "pkg1", "pkg1.xml"), stream);
                update.ServerURL = "https://server/pkg1/";
                update.LocalPath = "/tmp/pkg1/";
                return update;
            }
        }

        // The download job: each package file gets its server and local path, and the XML itself
        // is checked against the catalog's hash.
        [Fact]
        public void PackageFilesBecomeDownloadBeans()
        {
            Update update = Load("EN");
            update.XMLSHA256 = "FF";

            FileToDownloadBean installer = (FileToDownloadBean)update.GetInstallerFiles()[0];
            FileToDownloadBean xml = (FileToDownloadBean)update.GetXmlDescriptorFile()[0];

            Assert.Equal("pkg1", update.Id);
            Assert.Equal(UpdateStatus.NEW, update.Status);
            Assert.Equal("https://server/pkg1/Setup.EXE", installer.ServerPath);
            Assert.Equal("/tmp/pkg1/Setup.EXE", installer.LocalPath);
            Assert.Equal("AB", installer.CRC);
            Assert.Equal("https://server/pkg1/pkg1.xml", xml.ServerPath);
            Assert.Equal("FF", xml.CRC);
        }

        // Title, readme and command line follow the active language, falling back to the default.
        [Theory]
        [InlineData("FR", "Pilote audio", "readme_fr.txt", "setup.exe /s /fr")]
        [InlineData("JP", "Audio driver", "readme_en.txt", "setup.exe /s")]
        public void LanguageChoosesTitleReadmeAndCommand(string language, string title, string readme, string command)
        {
            Update update = Load(language);

            Assert.Equal(title, update.Title);
            Assert.Single(update.GetReadmeFiles());
            Assert.EndsWith(readme, ((FileToDownloadBean)update.GetReadmeFiles()[0]).LocalPath);
            Assert.Equal(command, update.GetInstallCommands.InstallCommand);
        }

        // The command installer reads return codes of type Return; codes missing stay "".
        [Fact]
        public void InstallCommandsCarryReturnCodes()
        {
            InstallCommands commands = Load("EN").GetInstallCommands;

            Assert.Equal(InstallType.CMD, commands.Type);
            Assert.Equal(ReturnCodeType.Return, commands.ReturnType);
            Assert.Equal("0,3010", commands.RC);
            Assert.Equal(string.Empty, commands.RCfailure);
        }
    }
}
