using System;
using System.IO;
using System.Runtime.CompilerServices;
using Common.telrevex_filedownloader;
using Stubs.Servers;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.Quest;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Tests.Telrevex
{
    // Package XML, catalog search and downloads (HTTPS downloader, BITS stand-in) against the
    // local web server serving Data/ (database.xml, pkg1/pkg1.xml, pkg1/pkg1.exe).
    public class PackageTests : IDisposable
    {
        private static readonly string data = Path.Combine(Here(), "Data");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "telrevex-pkg-" + Guid.NewGuid().ToString("N"));
        private readonly LocalWebServer server = new LocalWebServer(data);

        public PackageTests() { Directory.CreateDirectory(dir); }

        private static string Here([CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

        private static HttpsFileDownloader Https()
        {
            return new HttpsFileDownloader { ConnectionSettingsHandler = new ConnectionSettings() };
        }

        private static PackageElement Load(string file)
        {
            var processor = new PackageProcessor { File = file };
            using (var fs = File.OpenRead(file)) processor.LoadFromFile(fs);
            return processor.Package;
        }

        [Fact]
        public void PackageXmlReadsModelAndDetectionRules()
        {
            PackageElement p = Load(Path.Combine(data, "pkg1", "pkg1.xml"));

            Assert.Equal("Test driver", p.Title.Descs[0].Value);
            Assert.Equal(SeverityType.Critical, p.Severity.Type);
            Assert.Equal(RebootType.RebootRequested, p.Reboot.Type);
            Assert.Equal("pkg1.exe /s", p.Install.Cmdline[0].Commad);
            Assert.Equal(15, p.DownloadSize);

            var and = Assert.IsType<AndElement>(p.DetectInstall.Rule);
            var reg = Assert.IsType<_RegistryKeyValueElement>(and.Rules[0]);
            Assert.Equal(KeyType.DWORD, reg.Type);
            Assert.Equal("1", reg.KeyValue);
            Assert.Equal(@"PCI\VEN_8086&DEV_1234", ((_PnPIDElement)((OrElement)and.Rules[1]).Rules[1]).PnPId);
            Assert.Equal("_OS", ((NotElement)and.Rules[2]).Rules[0].ElementName);

            // Rules given with no And/Or/Not are held by a Require rule.
            Assert.Equal(RuleType.Require, p.Dependencies.Rule.RuleType);
            Assert.Equal(new[] { Language.EN, Language.FR }, ((_OSLangElement)p.Dependencies.Rule.Rules[1]).Langs);
        }

        [Fact]
        public void SavedPackageReadsBackEqual()
        {
            string file = Path.Combine(dir, "saved.xml");
            var processor = new PackageProcessor { File = file, Package = Load(Path.Combine(data, "pkg1", "pkg1.xml")) };
            processor.SaveToFile();

            PackageElement again = Load(file);
            Assert.Equal(processor.Package, again);
            Assert.Equal(2, again.Dependencies.Rule.Rules.Count);
        }

        [Fact]
        public void UnknownRuleElementLeavesNoPackage()
        {
            string file = Path.Combine(dir, "bad.xml");
            File.WriteAllText(file, "<Package name='x' id='x' version='1'><DetectInstall><_Bogus/></DetectInstall></Package>");
            Assert.Null(Load(file));
        }

        [Fact]
        public void CatalogSearchAndDownloadFromServer()
        {
            var downloader = Https();
            var catalog = new FileToDownloadBean { ServerPath = server.BaseUrl + "database.xml", LocalPath = Path.Combine(dir, "database.xml") };
            downloader.GeneralDownload(catalog);
            Assert.Equal(DownloadStatus.Downloaded, catalog.Status);

            Descriptor[] found = DatabaseProcessor.getDescriptors(catalog.LocalPath, "20XW", "WIN10", null, null, false);
            Descriptor d = Assert.Single(found);
            Assert.Equal("pkg1.xml", d.FileName);

            var xml = new FileToDownloadBean { ServerPath = server.BaseUrl + d.Url, LocalPath = Path.Combine(dir, d.FileName) };
            downloader.GeneralDownload(xml);
            PackageElement p = Load(xml.LocalPath);
            FileElement installer = p.Files.Installers[0];

            var exe = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/" + installer.Name, LocalPath = Path.Combine(dir, installer.Name), CRC = installer.CRC, Size = installer.Size };
            downloader.GeneralDownload(exe);
            Assert.Equal(DownloadStatus.Downloaded, exe.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "pkg1", "pkg1.exe")), File.ReadAllBytes(exe.LocalPath));
        }

        [Fact]
        public void DownloadWithWrongShaIsDeletedAndFails()
        {
            var exe = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/pkg1.xml", LocalPath = Path.Combine(dir, "pkg1.xml"), CRC = new string('0', 64) };
            Https().GeneralDownload(exe);
            Assert.Equal(DownloadStatus.Failed, exe.Status);
            Assert.False(File.Exists(exe.LocalPath));
        }

        private BITSDownloader Bits(string name)
        {
            return new BITSDownloader(new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT })
            {
                fileToDownloadBean = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/" + name, LocalPath = Path.Combine(dir, "bits", name), Size = 15 }
            };
        }

        [Fact]
        public void BitsDownloadsFileFromServer()
        {
            BITSDownloader bits = Bits("pkg1.exe");
            bits.StartDownload();
            Assert.Equal(DownloadStatus.Downloaded, bits.ResponseStatus);
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "pkg1", "pkg1.exe")), File.ReadAllBytes(bits.fileToDownloadBean.LocalPath));
        }

        [Fact]
        public void BitsHttpErrorFailsButKeepsBitsAvailable()
        {
            BitsStateManager.ResetForTests();
            BITSDownloader bits = Bits("missing.exe");
            bits.StartDownload();
            Assert.Equal(DownloadStatus.Failed, bits.ResponseStatus);
            Assert.False(File.Exists(bits.fileToDownloadBean.LocalPath));
            Assert.True(BitsStateManager.IsBitsAvailable);
        }

        [Fact]
        public void BitsTimeoutFailsButKeepsBitsAvailable()
        {
            BitsStateManager.ResetForTests();
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // A server that takes the connection and never answers: the job makes no progress.
                int port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
                BITSDownloader bits = new BITSDownloader(new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT })
                {
                    fileToDownloadBean = new FileToDownloadBean { ServerPath = "http://127.0.0.1:" + port + "/pkg1/pkg1.exe", LocalPath = Path.Combine(dir, "bits", "slow.exe"), Size = 15 },
                    MilliSecondTimeout = 1000
                };
                bits.StartDownload();
                Assert.Equal(DownloadStatus.Failed, bits.ResponseStatus);
                Assert.True(BitsStateManager.IsBitsAvailable);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void DownloadWithEmptyShaIsKept()
        {
            var exe = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/pkg1.exe", LocalPath = Path.Combine(dir, "pkg1.exe"), CRC = "" };
            Https().GeneralDownload(exe);
            Assert.Equal(DownloadStatus.Downloaded, exe.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "pkg1", "pkg1.exe")), File.ReadAllBytes(exe.LocalPath));
        }

        public void Dispose()
        {
            server.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
