using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Text;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using RenveVel;
using RenveVel.PayloadTypes;
using Xunit;

namespace Tests.RenveVel
{
    /// <summary>
    /// The add-in as the service loads it (MEF), closed as the service closes it.
    /// </summary>
    public sealed class RenveVelFixture : IDisposable
    {
        public IAddin Addin { get; } = new CompositionContainer(new AssemblyCatalog(typeof(global::RenveVel.Entry.AddinEntry).Assembly))
            .GetExportedValues<IAddin>().Single(a => a.Name == "RenveVel");

        public void Dispose()
        {
            ((AddinBase)Addin).OnExiting();
        }
    }

    public class RenveVelAddinTests : IClassFixture<RenveVelFixture>
    {
        private readonly IAddin _addin;

        public RenveVelAddinTests(RenveVelFixture fixture)
        {
            _addin = fixture.Addin;
        }

        private Response Call(string contract, string command, string payload = "{}")
        {
            return _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });
        }

        private static string Setting(Response response, string key)
        {
            return (string)JObject.Parse(response.Payload)["SettingList"].First(s => (string)s["key"] == key)["value"];
        }

        [Fact]
        public void GetState_ReportsEveryStateSetting()
        {
            Response response = Call("SystemManagement.WiFiSecurity", "Get-State");

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("true", Setting(response, "SystemPolicy"));
            Assert.Equal("false", Setting(response, "IsSupported"));
        }

        [Fact]
        public void SetState_UserPreferenceIsKeptAndReadBack()
        {
            Response off = Call("SystemManagement.WiFiSecurity", "Set-State", "{\"SettingList\":[{\"key\":\"UserPreference\",\"value\":\"false\"}]}");
            Response on = Call("SystemManagement.WiFiSecurity", "Set-State", "{\"SettingList\":[{\"key\":\"UserPreference\",\"value\":\"true\"}]}");

            Assert.Equal("false", Setting(off, "UserPreference"));
            Assert.Equal("true", Setting(on, "UserPreference"));
            Assert.Equal("true", Setting(on, "HasEverUsed"));
        }

        [Fact]
        public void GetWiFiAssessment_WithoutAdapterGivesNoNetwork()
        {
            Response response = Call("SystemManagement.WiFiSecurity", "Get-WiFiAssessment", "{\"ResponseDuration\":\"00:00:00\"}");

            Assert.Equal(0, response.ErrorCode);
            Assert.Empty((JArray)JObject.Parse(response.Payload)["NetworkList"]);
        }

        [Fact]
        public void GetWiFiHistory_AnswersTheHistoryList()
        {
            Response response = Call("SystemManagement.WiFiSecurity", "Get-WiFiHistory");

            Assert.Equal(0, response.ErrorCode);
            Assert.NotNull(JObject.Parse(response.Payload)["NetworkList"]);
        }

        [Fact]
        public void GetWiFiHistory_GivesTheShippedLevelAndReasonTexts()
        {
            var history = global::RenveVel.Services.UserDataAgent.Instance.GetNetworkHistory();
            history.Networks.Add(new global::RenveVel.Model.NetworkHistory.Network { Id = "t1", Ssid = "CafeNet", StartTime = DateTime.Now,
                Assessment = Assessment.Suspicious, Explanations = new System.Collections.Generic.List<Explanation> { Explanation.EvilTwin } });
            try
            {
                string payload = Call("SystemManagement.WiFiSecurity", "Get-WiFiHistory", "{\"SettingList\":[]}").Payload;

                Assert.Contains("\"Caution\"", payload);
                Assert.Contains("(evil twin)", payload);
            }
            finally
            {
                history.Networks.RemoveAll(n => n.Id == "t1");
            }
        }

        [Fact]
        public void WiFiHistoryRequest_ReadsThePeriodTypeItWrites()
        {
            var request = new WiFiSecurityHistoryRequest();
            request.HistoryFilter.PeriodType = PeriodType.Days;
            Assert.Equal(PeriodType.Days, WiFiSecurityHistoryRequest.FromJson(request.ToJson()).HistoryFilter.PeriodType);
        }

        // A waiting Get-State from a caller that passes no progress callback still answers the
        // state once the wait ends (here the caller has already cancelled it).
        [Fact]
        public void GetState_WithADurationAndNoProgressCallbackAnswersTheState()
        {
            var request = new Request
            {
                Contract = "SystemManagement.WiFiSecurity", Command = "Get-State",
                Payload = "{\"SettingList\":[{\"key\":\"ResponseDuration\",\"value\":\"00:00:05\"}]}",
                CancelEventHandle = new System.Threading.ManualResetEvent(true)
            };

            Response response = _addin.HandleRequest(request, null);

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("true", Setting(response, "SystemPolicy"));
        }

        [Fact]
        public void WiFiAssessmentResponse_KeepsEachReasonTextWithItsCode()
        {
            var response = new WiFiSecurityAssessmentResponse();
            var network = new NetworkAssessment { WiFiName = "CafeNet" };
            network.AssessmentReasons.Add(Tuple.Create(Explanation.ArpSpoofing, ""));
            network.AssessmentReasons.Add(Tuple.Create(Explanation.IpSpoofing, "ip"));
            response.NetworkAssessmentList.Add(network);

            var reasons = WiFiSecurityAssessmentResponse.FromJson(response.ToJson()).NetworkAssessmentList.Single().AssessmentReasons;

            Assert.Equal(new[] { Tuple.Create(Explanation.ArpSpoofing, ""), Tuple.Create(Explanation.IpSpoofing, "ip") }, reasons);
        }

        [Fact]
        public void WiFiAssessmentResponse_ReadsBackTheConnectedTime()
        {
            var response = new WiFiSecurityAssessmentResponse();
            response.NetworkAssessmentList.Add(new NetworkAssessment { WiFiName = "CafeNet", ConnectedTime = "2020-05-01T14:30:00" });

            string time = WiFiSecurityAssessmentResponse.FromJson(response.ToJson()).NetworkAssessmentList.Single().ConnectedTime;

            Assert.Equal("2020-05-01T14:30:00", time, ignoreCase: true);
        }

        [Fact]
        public void Responses_KeepReasonTextsWithCommas()
        {
            var reasons = new System.Collections.Generic.List<Tuple<Explanation, string>> { Tuple.Create(Explanation.EvilTwin, "Careful, a copy"), Tuple.Create(Explanation.IpSpoofing, "ip, forged") };
            var assessment = new WiFiSecurityAssessmentResponse();
            assessment.NetworkAssessmentList.Add(new NetworkAssessment { AssessmentReasons = reasons });
            var history = new WiFiSecurityHistoryResponse();
            history.NetworkHistoryList.Add(new NetworkHistory { AssessmentLevel = Tuple.Create(AssessmentLevel.Yellow, "Caution"), AssessmentReasons = reasons });

            Assert.Equal(reasons, WiFiSecurityAssessmentResponse.FromJson(assessment.ToJson()).NetworkAssessmentList.Single().AssessmentReasons);
            Assert.Equal(reasons, WiFiSecurityHistoryResponse.FromJson(history.ToJson()).NetworkHistoryList.Single().AssessmentReasons);
        }

        // A record trimmed earlier (plain SSID cleared, hashed SSID kept) still tells a later
        // connection to the same network that its promote was shown.
        [Fact]
        public void NetworkHistoryTrim_KeepsRecordsWhosePlainSsidWasCleared()
        {
            var history = global::RenveVel.Services.UserDataAgent.Instance.GetNetworkHistory();
            history.Networks.Add(new global::RenveVel.Model.NetworkHistory.Network { Id = "t2", HashedSsid = "h2", StartTime = DateTime.Now, PromoteTime = DateTime.Now });
            try
            {
                global::RenveVel.Services.NotificationAndUserDataManager.Instance.NetworkDisconnected("CafeNet");

                Assert.Contains(history.Networks, n => n.Id == "t2");
            }
            finally
            {
                history.Networks.RemoveAll(n => n.Id == "t2");
                global::RenveVel.Services.UserDataAgent.Instance.SaveNetworkHistory(history);
            }
        }

        [Fact]
        public void GetSecurityInformation_AnswersThroughTheSecurityCentre()
        {
            Response response = Call("SystemInformation.SecurityCenter", "Get-SecurityInformation");

            Assert.Equal(0, response.ErrorCode);
            Assert.True(JObject.Parse(response.Payload).ContainsKey("wscInfo"));
        }

        [Fact]
        public void LaunchDashlaneApp_IsRefused()
        {
            Assert.Equal(1, Call("SystemInformation.SecurityCenter", "Launch-DashlaneApp").ErrorCode);
        }

        [Fact]
        public void UnknownCommand_Gives404()
        {
            Assert.Equal(404, Call("SystemManagement.WiFiSecurity", "Get-Nothing").ErrorCode);
        }

        [Fact]
        public void GetSecurityToken_EncryptsTheTokenWithTheStoredConfigKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            string publicKey = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public).GetDerEncoded());
            AddinSetting.CurrentUser.Write("RenveVel_ECommerceConfig", new JObject
            {
                ["token"] = "tok-1", ["key"] = publicKey, ["route"] = "/buy", ["targetUrl"] = "http://127.0.0.1/shop"
            }.ToString());

            JObject payload = JObject.Parse(Call("Vantage.Security", "Get-SecurityToken").Payload);

            var engine = new Pkcs1Encoding(new RsaEngine());
            engine.Init(false, keys.Private);
            byte[] cipher = Convert.FromBase64String((string)payload["Token"]);
            JObject plain = JObject.Parse(Encoding.UTF8.GetString(engine.ProcessBlock(cipher, 0, cipher.Length)));
            Assert.Equal("tok-1", (string)plain["token"]);
            Assert.True(long.Parse((string)plain["time"]) > 1600000000);
            Assert.Equal("http://127.0.0.1/shop", (string)payload["TargetUrl"]);
        }

        [Fact]
        public void GetSecurityToken_RefusedKeyFails()
        {
            AddinSetting.CurrentUser.Write("RenveVel_ECommerceConfig", "{\"token\":\"t\",\"key\":\"bm90IGEga2V5\",\"route\":\"r\",\"targetUrl\":\"u\"}");

            Response response = Call("Vantage.Security", "Get-SecurityToken");

            Assert.Equal("Failed", response.ErrorDesc);
            Assert.Equal(string.Empty, response.Payload);
        }

        [Theory]
        [InlineData(AuthenticationAlgorithm.WPA3_SAE, CipherAlgorithm.CCMP, Assessment.Neutral)]
        [InlineData(AuthenticationAlgorithm.RSNA_PSK, CipherAlgorithm.CCMP, Assessment.Neutral)]
        [InlineData(AuthenticationAlgorithm.RSNA_PSK, CipherAlgorithm.TKIP, Assessment.Abnormal)]
        [InlineData(AuthenticationAlgorithm.Open, CipherAlgorithm.None, Assessment.HighlySuspicious)]
        [InlineData(AuthenticationAlgorithm.Unknown, CipherAlgorithm.CCMP, Assessment.HighlySuspicious)]
        [InlineData(AuthenticationAlgorithm.Open, CipherAlgorithm.WEP, Assessment.Abnormal)]
        public void NetworkSecurity_RatesAsTheRulesSay(AuthenticationAlgorithm auth, CipherAlgorithm cipher, Assessment expected)
        {
            Assert.Equal(expected, WiFiNetworks.NetSecurityToAssessment(auth, cipher));
        }
    }
}
