using System;
using System.Diagnostics;
using System.IO;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.VirtualExpertAddin.Entry;
using Meziantou.Framework.Win32;
using Microsoft.Win32;
using Stubs.Servers;
using Xunit;

namespace Tests.GarneVelVirtualExpertAddin
{
    public partial class VirtualExpertAddinTests
    {
        private static Response Call(string contract, string command, string payload = "{}")
        {
            return new AddinEntry().HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, null);
        }

        [Fact]
        public void Entry_AnswersAnUnknownCommandWith404()
        {
            Response r = Call("RemoteDesktopContract", "Nope");
            Assert.Equal(404, r.ErrorCode);
            Assert.Equal("RemoteDesktopContract-Nope is not supported", r.ErrorDesc);
        }

        [Fact]
        public void StartSession_RejectsAPinOfWrongLengthOrNotAllDigits()
        {
            Response shortPin = Call("RemoteDesktopContract", "StartSession", "{\"pin\":\"12345\"}");
            Assert.Equal(-5, shortPin.ErrorCode);
            Assert.Equal("{\"lastError\":-5,\"lastErrorMessage\":\"The entered PIN has an invalid length\",\"pid\":\"\"}", shortPin.Payload);
            Assert.Equal(-6, Call("RemoteDesktopContract", "StartSession", "{\"pin\":\"12345678a\"}").ErrorCode);
        }

        // The applet stands in as a copy of sleep named like it; StopSession clears only GUID-named download folders.
        [Fact]
        public void GetCurrentSession_FindsTheApplet_StopSessionClearsItsDownloads()
        {
            string bin = Path.Combine(Path.GetTempPath(), "ve-applet-" + Guid.NewGuid().ToString("N"));
            string download = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(download);
            File.Copy("/bin/sleep", Path.Combine(bin, "LMI_Rescue"));
            File.WriteAllText(Path.Combine(download, "Support-LogMeInRescue.exe"), "x");
            File.WriteAllText(Path.Combine(bin, "Support-LogMeInRescue.exe"), "x");
            Process applet = Process.Start(Path.Combine(bin, "LMI_Rescue"), "30");
            try
            {
                Assert.Contains("\"pid\":\"" + applet.Id + "\"", Call("RemoteDesktopContract", "GetCurrentSession").Payload);
                Assert.Equal(0, Call("RemoteDesktopContract", "StopSession").ErrorCode);
                Assert.False(Directory.Exists(download));
                Assert.True(File.Exists(Path.Combine(bin, "Support-LogMeInRescue.exe")));
            }
            finally
            {
                if (!applet.HasExited) applet.Kill();
                Directory.Delete(bin, true);
            }
        }

        // Under Mono WMI is not served: the maker query fails and so does the maker check, before any token is fetched.
        [Fact]
        public void CollectData_AFailedMakerQueryFailsTheCheck()
        {
            CredentialManager.WriteCredential(Target, "VESessionToken", Jwt(1), CredentialPersistence.LocalMachine);
            AddinSetting.LocalMachine.Write("veBffBaseUri", "http://127.0.0.1:9/");
            Response r = Call("VPPContract", "CollectData");
            CredentialManager.DeleteCredential(Target);
            Assert.Equal(new ArgumentNullException().HResult, r.ErrorCode);
        }

        // The applet comes from the server that the add-in setting RescueUrl names; an unsigned one is refused.
        [Fact]
        public void StartSession_FetchesTheAppletFromTheSetServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "rescue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "R"), "applet");
            using (var server = new LocalWebServer(root))
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Evritra\VantageService\AddinData\VirtualExpertAddin"))
            {
                key.SetValue("RescueUrl", server.BaseUrl + "R?Code=");
                Assert.Equal(-7, Call("RemoteDesktopContract", "StartSession", "{\"pin\":\"123456789\"}").ErrorCode);
                key.DeleteValue("RescueUrl");
            }
        }
    }
}
