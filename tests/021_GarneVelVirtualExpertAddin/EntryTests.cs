using System;
using System.Diagnostics;
using System.IO;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.VirtualExpertAddin.Entry;
using Meziantou.Framework.Win32;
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

        // Under Mono WMI is not served, so the upload stops at the BIOS query after the token refresh.
        [Fact]
        public void CollectData_RefreshesTheAccessTokenThenReadsTheDevice()
        {
            CredentialManager.WriteCredential(Target, "VESessionToken", Jwt(1), CredentialPersistence.LocalMachine);
            string posted = Serve("{\"accessToken\":\"a\",\"refreshToken\":\"r\"}", url =>
            {
                AddinSetting.LocalMachine.Write("veBffBaseUri", url);
                AddinSetting.LocalMachine.Write("veClientId", "c1");
                return Call("VPPContract", "CollectData");
            }, out Response r);
            CredentialManager.DeleteCredential(Target);

            Assert.StartsWith("/auth/refresh-token {\"refreshToken\":\"", posted);
            Assert.Equal(-1, r.ErrorCode);
            Assert.Equal("{\"lastError\":-1,\"lastErrorMessage\":\"An unknown error occurred\"}", r.Payload);
        }
    }
}
