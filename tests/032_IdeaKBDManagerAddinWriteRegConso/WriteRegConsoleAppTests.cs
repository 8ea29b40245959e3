using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using IdeaKBDManagerAddin_WriteRegConsoleApp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.IdeaKBDManagerAddinWriteRegConso
{
    [Collection("EVRITRA_RPC_PORT")]
    public class WriteRegConsoleAppTests
    {
        /// <summary>
        /// The program asks the service to record its folder, tries again after a failing
        /// errorcode and stops at the first errorcode 0 (two tries, 20 s apart).
        /// </summary>
        [Fact]
        public void MainRetriesUntilTheServiceAnswersZero()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            var requests = new List<Request>();
            var codes = new Queue<int>(new[] { 5, 0, 0 });
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
                        using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
                        {
                            reader.ReadLine();
                            lock (requests) requests.Add(Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine())));
                            writer.WriteLine(JsonConvert.SerializeObject(new { response = "{\"errorcode\":" + codes.Dequeue() + "}" }));
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                WriteRegConsoleApp.Main(new string[0]);
            }
            finally
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", oldPort);
            }

            Assert.Equal(2, requests.Count);
            Assert.Equal("SystemManagement.Regedit", requests[0].Contract);
            Assert.Equal("RegisterWidgetPath", requests[0].Command);
            var settings = JObject.Parse(requests[1].Payload)["settingList"];
            Assert.Equal(@"SOFTWARE\Evritra\HotkeyWidget", (string)settings[1]["value"]);
            Assert.Equal(Path.GetDirectoryName(typeof(WriteRegConsoleApp).Assembly.Location), (string)settings[3]["value"]);
        }

        /// <summary>
        /// A service that is not listening yet at the first try (20 s) is asked again at the
        /// second (40 s), which it answers.
        /// </summary>
        [Fact]
        public void MainTriesAgainWhenTheServiceIsNotThereYet()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string oldPort = Environment.GetEnvironmentVariable("EVRITRA_RPC_PORT");
            Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", port.ToString());
            int answered = 0;
            var listener = new TcpListener(IPAddress.Loopback, port);
            var server = new Thread(() =>
            {
                try
                {
                    Thread.Sleep(30000);
                    listener.Start();
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
                    using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
                    {
                        reader.ReadLine();
                        reader.ReadLine();
                        answered++;
                        writer.WriteLine(JsonConvert.SerializeObject(new { response = "{\"errorcode\":0}" }));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();
            try
            {
                WriteRegConsoleApp.Main(new string[0]);
            }
            finally
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("EVRITRA_RPC_PORT", oldPort);
            }

            Assert.Equal(1, answered);
        }
    }
}
