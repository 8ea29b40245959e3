using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.RegistryUtil;
using GestureMuteAlert.Service;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.GestureMuteAlert
{
    public class HubAndMonitorTests
    {
        // App and Translator follow the display language through this monitor's event.
        [Fact]
        public void RegistryMonitor_RaisesRegChangedWhenAValueChanges()
        {
            const string sub = @"Software\Tests036\User Profile";
            using (var key = Registry.CurrentUser.CreateSubKey(sub))
            using (var changed = new ManualResetEvent(false))
            {
                var monitor = new RegistryMonitor(@"HKEY_CURRENT_USER\" + sub, true) { WatchSubTree = false };
                string path = null;
                monitor.RegChanged += (s, e) => { path = e; changed.Set(); };
                monitor.Start();
                try
                {
                    Assert.False(changed.WaitOne(500));
                    key.SetValue("Languages", new[] { "de-DE" }, RegistryValueKind.MultiString);
                    Assert.True(changed.WaitOne(5000));
                    Assert.Equal(@"HKEY_CURRENT_USER\" + sub, path);
                }
                finally
                {
                    monitor.Stop();
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Tests036", false);
                }
                Assert.False(monitor.IsMonitoring);
            }
        }

        // A text request from a trusted caller (this process) comes back as it was sent.
        [Fact]
        public void Hub_EchoesTextRequestOfTrustedCaller()
        {
            Assert.Equal("hello", (string)Send(StartHub(), JToken.FromObject("hello")));
        }

        // A raw request goes to the three window handlers; the one non-empty Base64 reply is returned as bytes.
        [Fact]
        public void Hub_MergesTheWindowRepliesOfARawRequest()
        {
            Func<byte[], Guid, Task<string>> popUp = (d, id) => Task.FromResult(d[0] == 2 ? Convert.ToBase64String(new byte[] { 1, 1 }) : "");
            Func<byte[], Guid, Task<string>> other = (d, id) => Task.FromResult("");
            SignalHub.PipeDataArrivedAsync += popUp;
            SignalHub.PipeDataArrivedAsync += other;
            SignalHub.PipeDataArrivedAsync += other;
            try
            {
                int port = StartHub();
                var reply = Send(port, new JObject { ["raw"] = Convert.ToBase64String(new byte[] { 2, 3, 5 }) });
                Assert.Equal(new byte[] { 1, 1 }, Convert.FromBase64String((string)reply));
                reply = Send(port, new JObject { ["raw"] = Convert.ToBase64String(new byte[] { 0 }) });
                Assert.Equal(new byte[] { 8, 4 }, Convert.FromBase64String((string)reply));
            }
            finally
            {
                SignalHub.PipeDataArrivedAsync -= popUp;
                SignalHub.PipeDataArrivedAsync -= other;
                SignalHub.PipeDataArrivedAsync -= other;
            }
        }

        // A window handler that fails or gives no reply still counts, so the raw request is answered.
        [Fact]
        public void Hub_AnswersARawRequestWhenAHandlerThrowsOrGivesNull()
        {
            Func<byte[], Guid, Task<string>> failing = (d, id) => { throw new InvalidOperationException(); };
            Func<byte[], Guid, Task<string>> none = (d, id) => Task.FromResult<string>(null);
            Func<byte[], Guid, Task<string>> other = (d, id) => Task.FromResult("");
            SignalHub.PipeDataArrivedAsync += failing;
            SignalHub.PipeDataArrivedAsync += none;
            SignalHub.PipeDataArrivedAsync += other;
            try
            {
                int port = StartHub();
                var reply = Task.Run(() => Send(port, new JObject { ["raw"] = Convert.ToBase64String(new byte[] { 2 }) }));
                Assert.True(reply.Wait(10000));
                Assert.Equal(new byte[] { 8, 4 }, Convert.FromBase64String((string)reply.Result));
            }
            finally
            {
                SignalHub.PipeDataArrivedAsync -= failing;
                SignalHub.PipeDataArrivedAsync -= none;
                SignalHub.PipeDataArrivedAsync -= other;
            }
        }

        private static int StartHub()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            SignalHub.GetInstance().RpcEndpoint = port.ToString();
            return port;
        }

        // One request as GarneVel.RpcClient sends it: the client id line, then the request line.
        private static JToken Send(int port, JToken request)
        {
            using (var tcp = new TcpClient("127.0.0.1", port))
            using (var reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false)))
            using (var writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
            {
                writer.WriteLine(JsonConvert.SerializeObject("test"));
                writer.WriteLine(request.ToString(Formatting.None));
                return JObject.Parse(reader.ReadLine())["response"];
            }
        }
    }
}
