using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk;
using Stubs.Servers;
using Telrevex.Helpcenter.Quest;
using Telrevex.Util.Enum;
using Xunit;

namespace Tests.Rendavan
{
    // Search, download and install through the SDK, as the engine's ProgressThread calls it,
    // against the local web server serving a catalog of one package (Data/pkg1). Runs with
    // MONO_IOMAP=all (tests/Tests.runsettings): the engine writes its paths with '\'.
    [Collection("Rendavan engine")]
    public class PipelineEndToEndTests : IDisposable
    {
        private const string Prefs = @"SOFTWARE\Evritra\System Update\Preferences";
        private const string Bios = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string Os = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private readonly string root = Path.Combine(Path.GetTempPath(), "038srv-" + Guid.NewGuid().ToString("N"));
        private readonly LocalWebServer server;
        private readonly FoundRegistryValues found = new FoundRegistryValues();
        private static bool settingsRead;

        public PipelineEndToEndTests()
        {
            string data = Path.Combine(EnvironmentManager.InstallDirectory, "038_Rendavan", "Data", "pkg1");
            Directory.CreateDirectory(Path.Combine(root, "catalog"));
            Directory.CreateDirectory(Path.Combine(root, "pkg1"));
            foreach (string f in Directory.GetFiles(data))
                File.Copy(f, Path.Combine(root, "pkg1", Path.GetFileName(f)));
            Write("catalog/catalog.xml", "<packages count=\"1\"><package><location>/pkg1/pkg1_2_.xml</location><category>Driver</category><oslangs/><checksum>" + Sha("pkg1/pkg1_2_.xml") + "</checksum></package></packages>");
            Write("catalog/20XW_Win10_DESC.xml", "<descriptor><location>catalog.xml</location><checksum>" + Sha("catalog/catalog.xml") + "</checksum></descriptor>");
            server = new LocalWebServer(root);
            found.Set(Registry.LocalMachine, Prefs, "SelectionServer", server.BaseUrl + "catalog");
            found.Set(Registry.LocalMachine, Prefs, "HTTPSPackageServerName", server.BaseUrl.TrimEnd('/'));
            found.Set(Registry.LocalMachine, Prefs, "OfficialServer", server.BaseUrl);
            found.Set(Registry.LocalMachine, Prefs, "PackageSignature", "NO");
            found.Set(Registry.LocalMachine, Bios, "SystemManufacturer", "Evritra");
            found.Set(Registry.LocalMachine, Bios, "SystemProductName", "20XW0001");
            found.Set(Registry.LocalMachine, Os, "ProductName", "Windows 10 Pro");
            // The engine reads its settings once a process (HelloProcess keeps that instance):
            // read them again once, then point the live instance at each test's server.
            if (!settingsRead)
                EnvironmentManager.Instance.closeEM();
            settingsRead = true;
            EnvironmentManager em = EnvironmentManager.Instance;
            em.SelectionServer = server.BaseUrl + "catalog";
            em.HTTPSPackageServerName = server.BaseUrl.TrimEnd('/');
            em.OfficialServer = server.BaseUrl;
            em.PackageSignature = false;
            // The live instance may come from a test that ran before the BIOS values were written.
            em.Vendor = "EVRITRA";
            // HelloProcess keeps the instance it first saw; a test that renewed the settings leaves it behind.
            typeof(global::Rendavan.Engine.Process.HelloProcess).GetField("em", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, em);
            global::Rendavan.Egather.EgatherManager.InvalidateEgather();
            string repo = EnvironmentManager.GetAppDataFolder() + @"session\Repository\pkg1";
            if (Directory.Exists(repo))
                Directory.Delete(repo, true);
        }

        public void Dispose()
        {
            server.Dispose();
            found.Dispose();
            Directory.Delete(root, true);
            global::Rendavan.Egather.EgatherManager.InvalidateEgather();
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(root, name), text);
        }

        private string Sha(string name)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Path.Combine(root, name)))).Replace("-", "");
        }

        private static Update[] Search()
        {
            SuSdk sdk = SuSdk.Instance;
            sdk.GetSystemProperties();
            return sdk.GetApplicableUpdates(null, e => { }, ExecuteType.CheckUpdates, false);
        }

        [Fact]
        public void SearchFindsThePackageThatApplieshere()
        {
            Update[] found = Search();

            Assert.Equal("20XW0001", EnvironmentManager.Instance.MTM);
            Update update = Assert.Single(found);
            Assert.Equal("pkg1", update.Id);
            Assert.Equal(UpdateStatus.PICK_LIST, update.Status);
        }

        [Fact]
        public void DownloadFetchesTheInstaller()
        {
            Update[] found = Search();
            long bytes = 0;

            Update[] done = SuSdk.Instance.DownloadUpdates(found, new Update[0], n => bytes += n);

            Assert.Equal("pkg1", Assert.Single(done).Id);
            string exe = found[0].LocalPath + "pkg1.exe";
            Assert.Equal("pkg1 installer\n", File.ReadAllText(exe));
        }

        // Under Mono no signature is trusted: the installer is not run and the code gives 1000.
        [Fact]
        public void InstallStopsAtTheSignatureCheck()
        {
            Update[] found = Search();

            Update[] done = SuSdk.Instance.InstallUpdates(found, new Update[0], n => { });

            Assert.Equal(UpdateStatus.INSTALL_FAILED, Assert.Single(done).Status);
            Assert.Contains("pkg1", EnvironmentManager.UpdatesSignatureFailed);
        }

        // A stored update whose info xml fails the signature check leaves the database along
        // with its deleted folder.
        [Fact]
        public void StoredUpdateWithUnsignedInfoXmlLeavesTheDatabase()
        {
            Update[] found = Search();
            SuSdk.Instance.InstallUpdates(found, new Update[0], n => { });
            Assert.NotNull(global::Rendavan.Engine.DataBase.Instance.GetUpdate(found[0]));

            EnvironmentManager.Instance.PackageSignature = true;
            try
            {
                SuSdk.Instance.ReloadUpdateData();
            }
            finally
            {
                EnvironmentManager.Instance.PackageSignature = false;
            }

            Assert.Throws<global::Rendavan.Engine.DataBaseExceptions.UpdateNotFoundException>(() => global::Rendavan.Engine.DataBase.Instance.GetUpdate(found[0]));
        }

        // A package given with the file scheme is taken from the same path on the package server.
        [Fact]
        public void FileSchemeLocationIsFoundOnThePackageServer()
        {
            Directory.CreateDirectory(Path.Combine(root, "files"));
            Directory.Move(Path.Combine(root, "pkg1"), Path.Combine(root, "files", "pkg1"));
            Write("catalog/catalog.xml", "<packages count=\"1\"><package><location>file://files/pkg1/pkg1_2_.xml</location><category>Driver</category><oslangs/><checksum>" + Sha("files/pkg1/pkg1_2_.xml") + "</checksum></package></packages>");
            Write("catalog/20XW_Win10_DESC.xml", "<descriptor><location>catalog.xml</location><checksum>" + Sha("catalog/catalog.xml") + "</checksum></descriptor>");

            Update update = Assert.Single(Search());

            Assert.Equal("pkg1", update.Id);
            Assert.Equal(server.BaseUrl + "files/pkg1/", update.ServerURL);
        }

        // Both packages declined; pkg2 was declined while another server held it, so it matches
        // by Id only and must stay declined.
        [Fact]
        public void DeclinedUpdateStaysDeclinedAfterItsServerChanged()
        {
            Directory.CreateDirectory(Path.Combine(root, "pkg2"));
            File.Copy(Path.Combine(root, "pkg1", "pkg1.exe"), Path.Combine(root, "pkg2", "pkg2.exe"));
            Write("pkg2/pkg2_2_.xml", File.ReadAllText(Path.Combine(root, "pkg1", "pkg1_2_.xml")).Replace("pkg1", "pkg2").Replace("PKG1", "PKG2"));
            Write("catalog/catalog.xml", "<packages count=\"2\"><package><location>/pkg1/pkg1_2_.xml</location><category>Driver</category><oslangs/><checksum>" + Sha("pkg1/pkg1_2_.xml") + "</checksum></package>"
                + "<package><location>/pkg2/pkg2_2_.xml</location><category>Driver</category><oslangs/><checksum>" + Sha("pkg2/pkg2_2_.xml") + "</checksum></package></packages>");
            Write("catalog/20XW_Win10_DESC.xml", "<descriptor><location>catalog.xml</location><checksum>" + Sha("catalog/catalog.xml") + "</checksum></descriptor>");
            Update[] found = Search();
            found[1].ServerURL = "https://old.example/" + found[1].Id + "/";
            try
            {
                foreach (Update u in found)
                    SuSdk.Instance.DeclineUpdate(u);

                Update[] again = Search();

                Assert.Equal(2, again.Length);
                Assert.All(again, u => Assert.Equal(UpdateStatus.DECLINED, u.Status));
            }
            finally
            {
                SuSdk.Instance.RestoreDeclinedUpdates(found);
            }
        }

        [Fact]
        public void TaskCancelledBeforeItStartsEndsQuietly()
        {
            global::Rendavan.Engine.Task.HelloTask task = new global::Rendavan.Engine.Task.HelloTask();
            task.Cancel();

            task.StartExecution();

            Assert.False(task.Running);
            Assert.Empty(task.Response);
        }

        [Fact]
        public void MissingCatalogDescriptorFailsTheSearch()
        {
            File.Delete(Path.Combine(root, "catalog", "20XW_Win10_DESC.xml"));

            Assert.Throws<CatalogDescNotFoundException>(() => Search());
        }

        [Fact]
        public void InstallerMissingOnServerIsNotDownloaded()
        {
            Update[] found = Search();
            File.Delete(Path.Combine(root, "pkg1", "pkg1.exe"));

            Update[] done = SuSdk.Instance.DownloadUpdates(found, new Update[0], n => { });

            Assert.DoesNotContain(done, u => u.Id == "pkg1" && u.Status == UpdateStatus.PICK_LIST);
            Assert.False(File.Exists(found[0].LocalPath + "pkg1.exe"));
        }
    }
}
