using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using GenericMessagingAddin.Entry;
using GenericMessagingAddin.Services.Repositories.Config;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.GenericMessagingAddin
{
    /// <summary>
    /// The messaging add-in loaded through MEF by its Name, as the host loads it, with a config.xml
    /// of two categories in its message folder.
    /// </summary>
    [Collection("GenericMessagingAddin")]
    public class GenericMessagingAddinTests
    {
        private const string AppId = "Tests.GenericMessagingAddin.App";
        internal readonly IAddin _addin;

        public GenericMessagingAddinTests()
        {
            string config = ConfigAgent.GetConfigFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config,
                "<AddinConfiguration><Categories>" +
                "<Category id=\"Marketing\" sessionDuration=\"1:0:00:00\" sessionSpacing=\"0:1:00:00\" perSession=\"2\" />" +
                "<Category id=\"Services\" sessionDuration=\"1:0:00:00\" sessionSpacing=\"0:1:00:00\" perSession=\"2\" />" +
                "</Categories><Localizations><String appId=\"" + AppId + "\" lang=\"en\" id=\"Marketing\">Offers</String></Localizations></AddinConfiguration>");

            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly));
            _addin = container.GetExportedValues<IAddin>().Single(a => a.Name == "GenericMessagingAddin");
        }

        private Response Call(string contract, string command, string payload)
        {
            return _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });
        }

        private Response Messaging(string command, string payload) => Call("SystemManagement.Messaging", command, payload);

        [Fact]
        public void QueueMessage_UnknownMessage_FailsWithReason()
        {
            var response = Messaging("Queue-Message", "{\"Id\":\"" + Guid.NewGuid() + "\",\"AssociatedApp\":\"" + AppId + "\"}");

            Assert.Equal(0, response.ErrorCode);
            var result = JObject.Parse(response.Payload);
            Assert.Equal("Fail", (string)result["result"]);
            Assert.StartsWith("Can not find the message", (string)result["description"]);
        }

        [Fact]
        public void QueueMessage_WithoutAssociatedApp_IsInvalid()
        {
            var response = Messaging("Queue-Message", "{\"Id\":\"" + Guid.NewGuid() + "\"}");

            Assert.Equal(1, response.ErrorCode);
        }

        [Fact]
        public void DismissMessage_UnknownToast_ReportsFailed()
        {
            var response = Messaging("Dismiss-Message", "{\"ToastDialogId\":\"" + Guid.NewGuid() + "\"}");

            Assert.Equal("Failed", response.ErrorDesc);
            Assert.Equal("Fail", (string)JObject.Parse(response.Payload)["result"]);
        }

        [Fact]
        public void SetThenGetMessagingPreference_KeepsUserChoiceWithLocalizedName()
        {
            Messaging("Set-MessagingPreference", "{\"appId\":\"" + AppId + "\",\"categoryList\":[{\"id\":\"Marketing\",\"settingValue\":2},{\"id\":\"Services\",\"settingValue\":0}]}");

            var response = Messaging("Get-MessagingPreference", "{\"appId\":\"" + AppId + "\"}");

            var categories = (JArray)JObject.Parse(response.Payload)["appPreference"]["categoryList"];
            Assert.Equal(2, categories.Count);
            var marketing = categories.Single(c => (string)c["id"] == "Marketing");
            Assert.Equal(2, (int)marketing["settingValue"]);
            Assert.Equal("Offers", (string)marketing["displayName"]);
            Assert.Equal(0, (int)categories.Single(c => (string)c["id"] == "Services")["settingValue"]);
        }

        [Fact]
        public void AddNotification_ThenGetNotifications_ListsIt()
        {
            var id = Guid.NewGuid();
            Call("NotificationCenter", "Add-Notification", "{\"id\":\"" + id + "\",\"title\":\"Hello\",\"content\":\"World\",\"initiative\":\"Test\",\"category\":\"Marketing\"}");

            var response = Call("NotificationCenter", "Get-Notifications", "{\"type\":\"Content\",\"category\":\"All\"}");

            Assert.Equal(0, response.ErrorCode);
            var item = JArray.Parse(response.Payload).Single(n => (Guid)n["id"] == id);
            Assert.Equal("Hello", (string)item["title"]);
            Assert.False((bool)item["read"]);
        }

        [Fact]
        public void GetNotifications_WithoutType_IsInvalid()
        {
            Assert.Equal(1, Call("NotificationCenter", "Get-Notifications", "{}").ErrorCode);
        }

        [Fact]
        public void UnknownCommand_Answers404()
        {
            Assert.Equal(404, Messaging("No-Such-Command", "{}").ErrorCode);
        }
    }
}
