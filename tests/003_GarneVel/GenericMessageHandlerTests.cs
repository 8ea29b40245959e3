using System;
using GarneVel.Protocol;
using GarneVel.Protocol.GenericTaskHandler;
using Newtonsoft.Json.Linq;
using Windows.ApplicationModel.Activation;
using Xunit;

namespace Tests.GarneVel
{
    public class GenericMessageHandlerTests
    {
        [Fact]
        public void ProtocolActivationWithNotificationIdIsForwardedToMessaging()
        {
            string received = null;
            var server = new global::GarneVel.RpcServer(global::GarneVel.RpcClient.Port.ToString());
            server.Start((string req, out string resp, uint pid) => { received = req; resp = "{\"errorcode\":0}"; return true; }, null);
            try
            {
                var args = new VantageActivationArgs { Kind = ActivationKind.Protocol, Uri = new Uri("evritra-vantage://x?NotificationId=7") };
                Assert.True(GenericMessageHandler.GetInstance().HandleForegroundRequest(args));
                var req = JObject.Parse(received);
                Assert.Equal("SystemManagement.Messaging", (string)req["contract"]);
                Assert.Equal("Forward-MessageInvocation", (string)req["command"]);
                Assert.Equal("?NotificationId=7", (string)JObject.Parse((string)req["payload"])["arguments"]);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void OtherActivationsAreNotForwarded()
        {
            var handler = GenericMessageHandler.GetInstance();
            Assert.False(handler.HandleForegroundRequest(new VantageActivationArgs { Kind = ActivationKind.Protocol, Uri = new Uri("evritra-vantage://x?page=1") }));
            Assert.False(handler.HandleForegroundRequest(new VantageActivationArgs { Uri = new Uri("evritra-vantage://x?notificationId=7") }));
            Assert.False(handler.HandleForegroundRequest(null));
        }
    }
}
