using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Contracts.AppLauncher;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using TalviRio.AppLauncher;
using TalviRio.AutoLaunch;
using TalviRio.Entry;
using Xunit;

namespace Tests.TalviRio
{
    /// <summary>
    /// The add-in as the host loads it (MEF), with %PROGRAMDATA% pointed at a folder of its own for the
    /// support documents, and the HKCU Run entry and AutoLaunch key removed after each test.
    /// </summary>
    public class TalviRioAddinTests : IDisposable
    {
        private const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string AutoLaunchKey = @"SOFTWARE\Evritra\VantageService\AddinData\TalviRio\AutoLaunch";
        private readonly string _programData = Path.Combine(Path.GetTempPath(), "006-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldProgramData = Environment.GetEnvironmentVariable("PROGRAMDATA");
        private readonly IAddin _addin;

        public TalviRioAddinTests()
        {
            Environment.SetEnvironmentVariable("PROGRAMDATA", _programData);
            _addin = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly)).GetExportedValue<IAddin>();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PROGRAMDATA", _oldProgramData);
            Registry.CurrentUser.CreateSubKey(Run).DeleteValue("GarneVel", false);
            Registry.CurrentUser.DeleteSubKeyTree(AutoLaunchKey, false);
            if (Directory.Exists(_programData))
            {
                Directory.Delete(_programData, true);
            }
        }

        private Response Call(string contract, string command, string payload)
        {
            return _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, null);
        }

        private string NewFile(params string[] path)
        {
            string file = Path.Combine(_programData, Path.Combine(path));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "%PDF-1.4");
            return file;
        }

        [Fact]
        public void StartupToggleWritesAndRemovesTheRunEntry()
        {
            Assert.Equal("TalviRio", _addin.Name);
            Response on = Call("Feature.AutoLaunch", "Set-StartupAutoLaunchToggleStatus", "{\"toggleValue\":true}");
            Assert.Equal("{\"toggleValue\":true}", on.Payload);
            string launcher = Path.Combine(Path.GetDirectoryName(typeof(AddinEntry).Assembly.Location), "GarneVel.exe");
            Assert.Equal(launcher, Registry.CurrentUser.OpenSubKey(Run).GetValue("GarneVel"));

            Call("Feature.AutoLaunch", "Set-StartupAutoLaunchToggleStatus", "{\"toggleValue\":false}");
            Assert.Null(Registry.CurrentUser.OpenSubKey(Run).GetValue("GarneVel"));
            // The user's choice stays recorded, so the toggle reads off rather than unknown.
            Assert.Equal("{\"toggleValue\":false}", Call("Feature.AutoLaunch", "Get-StartupAutoLaunchToggleStatus", null).Payload);
        }

        [Fact]
        public void StartupToggleRejectsABadPayload()
        {
            Response response = Call("Feature.AutoLaunch", "Set-StartupAutoLaunchToggleStatus", "yes");
            Assert.Equal(-1, response.ErrorCode);
            Assert.Equal("yes", response.Payload);
        }

        [Fact]
        public void CompanionUninstallClearsTheStartupEntryAndToggle()
        {
            Call("Feature.AutoLaunch", "Set-StartupAutoLaunchToggleStatus", "{\"toggleValue\":true}");
            _addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { AppxPfn = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8", Trigger = AppxDeploymentTrigger.Uninstalled });
            Assert.Null(Registry.CurrentUser.OpenSubKey(Run).GetValue("GarneVel"));
            Assert.Null(Call("Feature.AutoLaunch", "Get-StartupAutoLaunchToggleStatus", null).Payload);
        }

        [Fact]
        public async Task DailyRefreshRemovesTheRunEntryWhenTheCompanionIsNotInstalled()
        {
            Registry.CurrentUser.CreateSubKey(Run).SetValue("GarneVel", "/old/GarneVel.exe");
            await VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync();
            Assert.Null(Registry.CurrentUser.OpenSubKey(Run).GetValue("GarneVel"));
        }

        [Fact]
        public async Task DailyRefreshPointsTheRunEntryAtTheLauncherWhenTheCompanionIsInstalled()
        {
            // The companion registered in the user's package repository, as the device filter reads it.
            const string name = "E046963F.EvritraCompanion_10.2202.1.0_x64__k1h2ywk1493x8";
            const string package = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages\" + name;
            Registry.CurrentUser.CreateSubKey(package).SetValue("PackageID", name);
            Registry.CurrentUser.CreateSubKey(Run).SetValue("GarneVel", "/old/GarneVel.exe");
            try
            {
                await VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync();
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(package, false);
            }
            string launcher = Path.Combine(Path.GetDirectoryName(typeof(AddinEntry).Assembly.Location), "GarneVel.exe");
            Assert.Equal(launcher, Registry.CurrentUser.OpenSubKey(Run).GetValue("GarneVel"));
        }

        [Fact]
        public void ManualsAreListedInTheirGroupsInOrder()
        {
            NewFile("Evritra", "UserManuals", "fr", "manuals_Setup", "2_Safety.pdf");
            NewFile("Evritra", "UserManuals", "fr", "manuals_Setup", "1_Setup.pdf");
            NewFile("Evritra", "UserManuals", "fr", "manuals_Setup", "notes.txt");
            Response response = Call("SystemInformation.SupportDocuments", "Get-SupportDocuments", "{\"requestType\":\"manuals\",\"uiLang\":\"fr-FR\"}");
            JObject payload = JObject.Parse(response.Payload);
            Assert.Equal("success", (string)payload["result"]);
            JToken group = payload["groutList"][0];
            Assert.Equal("Setup", (string)group["label"]);
            Assert.Equal(new[] { "Setup", "Safety" }, group["documentList"].Select(d => (string)d["displayName"]));
            Assert.False((bool)group["documentList"][0]["fileList"][0]["isProtected"]);
        }

        [Fact]
        public void AManualWithACapitalExtensionIsListed()
        {
            string guide = NewFile("Evritra", "UserManuals", "fr", "Guide.PDF");
            JObject payload = JObject.Parse(Call("SystemInformation.SupportDocuments", "Get-SupportDocuments", "{\"requestType\":\"manuals\",\"uiLang\":\"fr-FR\"}").Payload);
            Assert.Equal(guide, (string)payload["groutList"][0]["documentList"][0]["fileList"][0]["launchFile"]);
        }

        [Fact]
        public void WarrantyTermsFallBackToEnglish()
        {
            // The code's Windows path "en\\WarrantyTerms.pdf" is a single file name here.
            string terms = NewFile("Evritra", "Warranty", "en\\WarrantyTerms.pdf");
            JObject payload = JObject.Parse(Call("SystemInformation.SupportDocuments", "Get-SupportDocuments", "{\"requestType\":\"warranty\",\"uiLang\":\"de-DE\"}").Payload);
            JToken document = payload["groutList"][0]["documentList"][0];
            Assert.Equal("en", (string)document["lang"]);
            Assert.Equal(Path.GetFullPath(terms), Path.GetFullPath((string)document["fileList"][0]["launchFile"]));
        }

        [Fact]
        public void SupportDocumentsFailWithoutDocumentsOrPayload()
        {
            JObject payload = JObject.Parse(Call("SystemInformation.SupportDocuments", "Get-SupportDocuments", "{\"requestType\":\"manuals\",\"uiLang\":\"en\"}").Payload);
            Assert.Equal("fail", (string)payload["result"]);
            Assert.Equal(400, Call("SystemInformation.SupportDocuments", "Get-SupportDocuments", " ").ErrorCode);
        }

        [Fact]
        public void OnlyADocumentOfTheRequestedKindIsLaunched()
        {
            string terms = NewFile("Evritra", "Warranty", "en", "WarrantyTerms.pdf");
            string payload = new JObject { ["requestType"] = "manuals", ["launchFile"] = terms }.ToString();
            JObject response = JObject.Parse(Call("SystemInformation.SupportDocuments", "Launch-SupportDocument", payload).Payload);
            Assert.Equal("fail", (string)response["result"]);
            Assert.StartsWith("Not a manuals document", (string)response["resultDescription"]);
        }

        [Fact]
        public void PredefinedAppsAreFoundAndValidatedBeforeLaunch()
        {
            AppLauncherAgent.SetAppStateMap(AppLauncherAgent.GetPredefinedApps(
                "{\"signed\":{\"executable\":\"/bin/sh\",\"validation\":\"evritra-signing\"}}"));
            Assert.Equal(404, Launch("{\"appName\":\"other\"}")["result"]["errorCode"]);
            // An app without Evritra's signature is refused.
            Assert.Equal(2, Launch("{\"appName\":\"signed\"}")["result"]["errorCode"]);
        }

        [Fact]
        public void DesktopAppLaunchRefusesWhatIsNotAShortcut()
        {
            Assert.Equal("false", (string)Launch("{\"pathToLnkFile\":\"/bin/sh\"}")["result"]["success"]);
            Assert.Equal("false", (string)Launch("{\"pathToLnkFile\":\"%PROGRAMDATA%/missing.lnk\"}")["result"]["success"]);
            Assert.Equal(501, Call("SystemUtilities.AppLauncher", "Launch-DesktopApp", "{\"desktopAppLaunchDetails\":{}}").ErrorCode);
            Assert.Equal(400, Call("SystemUtilities.AppLauncher", "Launch-DesktopApp", "[").ErrorCode);
        }

        [Fact]
        public void UnknownCommandIsNotFound()
        {
            Response response = Call("Feature.AutoLaunch", "Remove-All", null);
            Assert.Equal(404, response.ErrorCode);
            Assert.Equal(ResponseType.Terminal, response.Type);
        }

        private JObject Launch(string details)
        {
            return JObject.Parse(Call("SystemUtilities.AppLauncher", "Launch-DesktopApp", "{\"desktopAppLaunchDetails\":" + details + "}").Payload);
        }
    }
}
