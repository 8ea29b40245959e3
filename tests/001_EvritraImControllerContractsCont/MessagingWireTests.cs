using System.IO;
using System.Xml.Serialization;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.EvritraImControllerContractsCont
{
    /// <summary>
    /// Wire formats of the SystemManagement.Messaging contract as its callers (004, 011, 003) write
    /// and read them and as 008 reads and writes them (JSON to callers, XML to the plugin).
    /// </summary>
    public class MessagingWireTests
    {
        private static string ToXml<T>(T value)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        [Fact]
        public void TriggerMessagePayloadAsCallersSendItIsRead()
        {
            var payload = new JObject
            {
                ["id"] = "0b8a1f8e-7d1c-4c1e-9a57-2f0c1d2e3f40",
                ["associatedApp"] = "E046963F.EvritraCompanion_k1h2ywk1493x8",
                ["resources"] = new JArray(new JObject { ["key"] = "%_WIFI_NAME_%", ["value"] = "Home" }),
                ["canPopupAtSameTime"] = true
            }.ToString();

            var request = Serialization<TriggerMessageQueueRequest>.FromJson(payload);

            Assert.Equal("E046963F.EvritraCompanion_k1h2ywk1493x8", request.AssociatedApp);
            Assert.True(request.CanPopupAtSameTime);
            Assert.Equal("%_WIFI_NAME_%", request.Resources[0].Key);
            Assert.Equal("Home", request.Resources[0].Value);
        }

        [Fact]
        public void QueueRequestBecomesTriggerRequestThroughJson()
        {
            // RequestResponder.QueueMessageAsync rebuilds an allowed queue request as a trigger
            // request and hands it on as JSON.
            var queued = MessageQueueRequest.FromJson("{\"id\":\"a\",\"associatedApp\":\"app\",\"requestingComponent\":\"c\",\"resources\":[{\"key\":\"k\",\"value\":\"v\"}]}");
            var json = new TriggerMessageQueueRequest { Id = queued.Id, AssociatedApp = queued.AssociatedApp, RequestingComponent = queued.RequestingComponent, Resources = queued.Resources, CanPopupAtSameTime = true }.ToJson();

            var trigger = TriggerMessageQueueRequest.FromJson(json);

            Assert.Equal("c", trigger.RequestingComponent);
            Assert.Equal("v", trigger.Resources[0].Value);
            Assert.True(trigger.CanPopupAtSameTime);
        }

        [Fact]
        public void TriggerResultIsReadByCallersWithLowerCaseNames()
        {
            // 004 and 011 read payload "result" == "Success" and "toastDialogId", case-sensitively.
            var payload = JObject.Parse(new MessageRequestResult { Result = Result.Success, Description = "shown", ToastDialogId = "d1" }.ToJson());

            Assert.Equal("Success", (string)payload.SelectToken("result"));
            Assert.Equal("d1", (string)payload.SelectToken("toastDialogId"));
            Assert.Equal(Result.Success, MessageRequestResult.FromJson(payload.ToString()).Result);
        }

        [Fact]
        public void ResultOutsideTheResultClassStillWritesItsName()
        {
            // 008 writes MsgDisplayResult_Notification from an anonymous object holding a Result.
            var args = JObject.Parse(new { Result = Result.Fail, Description = "Unknown" }.ToJson());

            Assert.Equal("Fail", (string)args["Result"]);
        }

        [Fact]
        public void DismissPayloadCarriesTheDialogId()
        {
            var request = DismissMessageRequest.FromJson(new JObject { ["toastDialogId"] = "d1" }.ToString());

            Assert.Equal("d1", request.ToastDialogId);
        }

        [Fact]
        public void ForwardInvocationPayloadAsTheAppSendsItIsRead()
        {
            // 003 sends the query string in a single-quoted JSON object.
            var request = NotificationInvokedDetailsRequest.FromJson("{'arguments':'?notificationId=7&plugin=P'}");

            Assert.Equal("?notificationId=7&plugin=P", request.Arguments);
        }

        [Fact]
        public void OobeQuietPeriodStateRoundTrips()
        {
            var json = new OobeQuietPeriodToastLimitState { AppId = "app", Enabled = true, IsSupported = true }.ToJson();
            var state = OobeQuietPeriodToastLimitState.FromJson(json);

            Assert.Equal("app", (string)JObject.Parse(json)["appId"]);
            Assert.True(state.Enabled && state.IsSupported);
        }

        [Fact]
        public void PreferenceGetRequestAndResponseUseTheirJsonNames()
        {
            var request = MessagingPreferenceGetRequest.FromJson("{\"appId\":\"app\",\"lang\":\"en\"}");
            var response = new MessagingPreferenceGetResponse
            {
                AppPreference = new ApplicationPreference
                {
                    AppId = request.AppId,
                    CategoryList = new[] { new CategoryGetPreference { CategoryId = "promo", Value = Preference.Disabled, IsManaged = true } }
                }
            };

            var read = JObject.Parse(response.ToJson());

            Assert.Equal("en", request.Lang);
            Assert.Equal("promo", (string)read.SelectToken("appPreference.categoryList[0].id"));
            Assert.True((bool)read.SelectToken("appPreference.categoryList[0].isPolicyManaged"));
            Assert.Equal(Preference.Disabled, MessagingPreferenceGetResponse.FromJson(read.ToString()).AppPreference.CategoryList[0].Value);
        }

        [Fact]
        public void SetPreferenceFromJsonIsForwardedAsPluginXml()
        {
            // 008 reads Set-MessagingPreference as JSON and forwards it to the plugin as XML.
            var request = MessagingPreferenceSetRequest.FromJson("{\"appId\":\"app\",\"categoryList\":[{\"id\":\"promo\",\"settingValue\":\"Disabled\"}]}");

            var xml = ToXml(request);
            var back = MessagingPreferenceSetRequest.FromXml(xml);

            Assert.Contains("<CategoryList>", xml);
            Assert.Contains("<Category id=\"promo\" settingValue=\"Disabled\" />", xml);
            Assert.Equal("app", back.AppId);
            Assert.Equal(Preference.Disabled, back.CategoryList[0].Value);
        }

        [Fact]
        public void ResultXmlUsesLowerCaseNames()
        {
            var xml = ToXml(new MessageRequestResult { Result = Result.Fail, Description = "x" });

            Assert.Contains("result=\"fail\"", xml);
            Assert.DoesNotContain("toastDialogId", xml);
            Assert.Equal(Result.Fail, MessageRequestResult.FromXml(xml).Result);
        }

        [Fact]
        public void QueueRequestXmlNestsSubstitutions()
        {
            var xml = ToXml(new MessageQueueRequest { Id = "a", AssociatedApp = "app", Resources = new[] { new Substitution { Key = "k", Value = "v" } } });
            var back = MessageQueueRequest.FromXml(xml);

            Assert.Contains("<Resources><Substitution key=\"k\" value=\"v\" /></Resources>", xml.Replace("\r", "").Replace("\n", "").Replace("  ", ""));
            Assert.Equal("v", back.Resources[0].Value);
        }
    }
}
