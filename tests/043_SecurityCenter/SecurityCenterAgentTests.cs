using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SecurityCenter;
using SecurityCenterContract.DataTypes.DoMcAfeeActions;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using Xunit;

namespace Tests.SecurityCenter
{
    // Reached as the add-in's RequestResponder does: payload JSON -> request -> agent -> ToJson().
    public class SecurityCenterAgentTests
    {
        private static JObject GetInfo(string payload)
        {
            var request = SecurityInformationRequest.FromJson(payload);
            return JObject.Parse(new SecurityCenterAgent().GetSecurityCenterInformationAsync(request).Result.ToJson());
        }

        [Fact]
        public void GetSecurityInformationAllFillsEachSectionWithItsOwnAnswer()
        {
            var json = GetInfo("{\"filter\":255}");

            Assert.NotNull(json["securitySnapshot"]);
            // No Security Center here: the section reports the failure instead of throwing.
            Assert.Equal("WSCFAILED", (string)json["wscInfo"]["status"]);
            Assert.False(string.IsNullOrEmpty((string)json["wscInfo"]["errorMessage"]));
            Assert.NotNull(json["ioc"]);
            Assert.Equal(JTokenType.Null, json["windowsActivation"]["isActivated"].Type);
            var volumes = (JArray)json["bitLocker"]["volumeList"];
            Assert.Equal(System.IO.DriveInfo.GetDrives().Length, volumes.Count);
            Assert.All(volumes, v => Assert.Equal(JTokenType.Null, v["encrypted"].Type));
        }

        [Fact]
        public void FilterBitsLeaveOtherSectionsNull()
        {
            var json = GetInfo("{\"filter\":64}");

            Assert.NotNull(json["bitLocker"]);
            foreach (var name in new[] { "securitySnapshot", "wscInfo", "ioc", "vpn", "pwdManager", "windowsActivation" })
            {
                Assert.Equal(JTokenType.Null, json[name].Type);
            }
        }

        [Fact]
        public void IntelOnlineConnectCountsAsInstalledOnlyWithAVersionValue()
        {
            const string key = @"SOFTWARE\Intel\Online Connect";
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                try
                {
                    hklm.CreateSubKey(key).Dispose();
                    Assert.False((bool)GetInfo("{\"filter\":4}")["ioc"]["isInstalled"]);

                    using (var k = hklm.CreateSubKey(key)) k.SetValue("Version", "1.0");
                    Assert.True((bool)GetInfo("{\"filter\":4}")["ioc"]["isInstalled"]);
                }
                finally
                {
                    hklm.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void LaunchUacAndBitLockerReportFailureWithTheLaunchError()
        {
            // The Windows system tools are not on this machine, so each launch fails with its reason.
            foreach (var response in new[] { new SecurityCenterAgent().LaunchUACControl(), new SecurityCenterAgent().LaunchBitLocker() })
            {
                var json = JObject.Parse(response.ToJson());
                Assert.Equal("Failed", (string)json["status"]);
                Assert.False(string.IsNullOrEmpty((string)json["errorMessage"]));
            }
        }

        [Fact]
        public void DoMcAfeeActionsBuyFailsWhenTheSdkIsNotTrusted()
        {
            // The vendor SDK file is absent, so its hash check fails and no SDK call is made.
            var request = DoMcAfeeActionsRequest.FromJson("{\"actionName\":\"LaunchMcAfeeBuy\"}");
            var json = JObject.Parse(new SecurityCenterAgent().DoMcAfeeActionsAsync(request).Result.ToJson());

            Assert.False((bool)json["result"]);
        }

        [Fact]
        public void DoMcAfeeActionsRejectsAnUnknownAction()
        {
            var request = DoMcAfeeActionsRequest.FromJson("{\"actionName\":\"Format-Disk\"}");
            var response = new SecurityCenterAgent().DoMcAfeeActionsAsync(request).Result;

            Assert.False(response.Result);
            Assert.Contains("Format-Disk", response.Message);
        }
    }
}
