using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Addin;
using GetConfig;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.GetConfig
{
    public class OnlineConfigerTests
    {
        /// <summary>A local stand-in for the config server: records each X-Ab-Params header.</summary>
        private sealed class ConfigServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly int _status;
            private readonly string _body;
            public readonly List<string> AbParams = new List<string>();
            public readonly string Url;

            public ConfigServer(string body, int status = 200)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _body = body;
                _status = status;
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                _listener.BeginGetContext(OnRequest, null);
                Url = $"http://127.0.0.1:{port}/v1/config/wifi-security/default/";
                AddinSetting.CurrentUser.Delete(Url);
            }

            private void OnRequest(IAsyncResult ar)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.EndGetContext(ar); } catch { return; }
                lock (AbParams) AbParams.Add(ctx.Request.Headers["X-Ab-Params"]);
                _listener.BeginGetContext(OnRequest, null);
                ctx.Response.StatusCode = _status;
                byte[] bytes = Encoding.UTF8.GetBytes(_body);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }

            public int Count { get { lock (AbParams) return AbParams.Count; } }

            public void Dispose()
            {
                _listener.Close();
                AddinSetting.CurrentUser.Delete(Url);
            }
        }

        private static ConfigOptions Options(string name, string uuid = "00000000-0000-0000-0000-000000000000") =>
            new ConfigOptions
            {
                Name = name, Version = "1.2.3", Category = "Addin",
                DeviceId = "dev-1", Geo = "us", Locale = "en",
                ExpiredMinutes = 60, RateNumerator = 1, RateDenominator = 1, Uuid = uuid
            };

        [Fact]
        public void GetConfig_SendsAbParamsHeader_ReturnsBody_AndSavesTimestamp()
        {
            using (var server = new ConfigServer("{\"enabled\":true}"))
            {
                string body = new OnlineConfiger(server.Url, Options("T030Job")).GetConfig();

                Assert.Equal("{\"enabled\":true}", body);
                JObject ab = JObject.Parse(server.AbParams[0]);
                Assert.Equal("00000000-0000-0000-0000-000000000000", (string)ab["u_uid"]);
                Assert.Equal("dev-1", (string)ab["d_id"]);
                Assert.Equal("us", (string)ab["d_geo"]);
                Assert.Equal("en", (string)ab["d_lang"]);
                Assert.Equal("T030Job", (string)ab["a_name"]);
                Assert.Equal("1.2.3", (string)ab["a_ver"]);
                Assert.Equal("Addin", (string)ab["a_category"]);
                DateTime saved = DateTime.Parse(AddinSetting.CurrentUser.Read(server.Url));
                Assert.True((DateTime.Now - saved).TotalMinutes < 1);
            }
        }

        [Fact]
        public void GetConfig_SkipsUntilExpiredMinutesHavePassed()
        {
            using (var server = new ConfigServer("cfg"))
            {
                var configer = new OnlineConfiger(server.Url, Options("T030Time"));
                AddinSetting.CurrentUser.Write(server.Url, DateTime.Now.AddMinutes(-30).ToString("s"));
                Assert.Equal(string.Empty, configer.GetConfig());
                Assert.Equal(0, server.Count);

                AddinSetting.CurrentUser.Write(server.Url, DateTime.Now.AddMinutes(-61).ToString("s"));
                Assert.Equal("cfg", configer.GetConfig());
                Assert.Equal(1, server.Count);
            }
        }

        [Fact]
        public void GetConfig_SamplesByUuidBucket_AndSavedRateOverridesOptions()
        {
            using (var server = new ConfigServer("cfg"))
            {
                // Hash 1 falls in bucket 2 of 2: outside a 1/2 sample.
                ConfigOptions options = Options("T030Rate", "00000001-0000-0000-0000-000000000000");
                options.ExpiredMinutes = 0;
                options.RateDenominator = 2;
                var configer = new OnlineConfiger(server.Url, options);
                Assert.Equal(string.Empty, configer.GetConfig());
                Assert.Equal(0, server.Count);

                AddinSetting.CurrentUser.Write("OnlineConfig_T030Rate_RateNumerator", "2");
                try
                {
                    Assert.Equal("cfg", configer.GetConfig());
                    Assert.Equal(1, server.Count);
                }
                finally
                {
                    AddinSetting.CurrentUser.Delete("OnlineConfig_T030Rate_RateNumerator");
                }
            }
        }

        [Fact]
        public void GetConfig_SelectsUuidWhoseHashIsIntMinValue()
        {
            using (var server = new ConfigServer("cfg"))
            {
                ConfigOptions options = Options("T030MinHash", "80000000-0000-0000-0000-000000000000");
                Assert.Equal(int.MinValue, Guid.Parse(options.Uuid).GetHashCode());
                Assert.Equal("cfg", new OnlineConfiger(server.Url, options).GetConfig());
            }
        }

        [Fact]
        public void GetConfig_WithoutGeo_SendsNothingAndSavesNoTimestamp()
        {
            using (var server = new ConfigServer("cfg"))
            {
                ConfigOptions options = Options("T030NoGeo");
                options.Geo = string.Empty;
                Assert.Equal(string.Empty, new OnlineConfiger(server.Url, options).GetConfig());
                Assert.Equal(0, server.Count);
                Assert.True(string.IsNullOrEmpty(AddinSetting.CurrentUser.Read(server.Url)));
            }
        }

        [Fact]
        public void GetConfig_ServerError_ReturnsEmpty_ButWaitsOutTheInterval()
        {
            using (var server = new ConfigServer("boom", 500))
            {
                var configer = new OnlineConfiger(server.Url, Options("T030Err"));
                Assert.Equal(string.Empty, configer.GetConfig());
                Assert.Equal(string.Empty, configer.GetConfig());
                Assert.Equal(1, server.Count);
            }
        }

        [Fact]
        public void Uuid_IsCreatedOnceAndShared()
        {
            AddinSetting.CurrentUser.Delete("OnlineConfig_Uuid");
            string first = new ConfigOptions().Uuid;

            Guid.Parse(first);
            Assert.Equal(first, new ConfigOptions().Uuid);
            Assert.Equal(first, AddinSetting.CurrentUser.Read("OnlineConfig_Uuid"));
        }

        [Fact]
        public void GetConfigAsync_HandsEachHandlerOnlyItsOwnBody()
        {
            using (var first = new ConfigServer("first"))
            using (var second = new ConfigServer("second"))
            {
                var results = new List<string>();
                var done = new SemaphoreSlim(0);
                new OnlineConfiger(first.Url, Options("T030Async")).GetConfigAsync((s, e) =>
                {
                    lock (results) results.Add("A:" + e.Result);
                    done.Release();
                });
                Assert.True(done.Wait(10000));
                new OnlineConfiger(second.Url, Options("T030Async")).GetConfigAsync((s, e) =>
                {
                    lock (results) results.Add("B:" + e.Result);
                    done.Release();
                });
                Assert.True(done.Wait(10000));
                done.Wait(500);

                Assert.Equal(new[] { "A:first", "B:second" }, results);
                Assert.Contains("\"d_id\":\"dev-1\"", first.AbParams[0]);
            }
        }
    }
}
