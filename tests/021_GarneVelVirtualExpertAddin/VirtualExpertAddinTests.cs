using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.VirtualExpertAddin.ContractHandlers.UserSessionContract;
using GarneVel.VirtualExpertAddin.Utils;
using Meziantou.Framework.Win32;
using Xunit;

namespace Tests.GarneVelVirtualExpertAddin
{
    public partial class VirtualExpertAddinTests
    {
        private const string Target = "EvritraVEScheduler";

        static VirtualExpertAddinTests()
        {
            CredentialManager.StoreFile = Path.Combine(Path.GetTempPath(), "ve-tests-" + Guid.NewGuid().ToString("N"), "cred.json");
            string folder = Path.Combine(VantageConfigUtil.AddinConfigRoot, "VirtualExpertAddin");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "cloudsettings.json"), "{\"supportUrl\":\"https://support.example/\"}");
            AddinEnvironment.Setup("VirtualExpertAddin");
        }

        // A refresh token whose exp claim lies the given hours from now (unsigned, as the code reads it).
        private static string Jwt(int hours)
        {
            Func<string, string> b64 = s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            long exp = DateTimeOffset.UtcNow.AddHours(hours).ToUnixTimeSeconds();
            return b64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + b64("{\"exp\":" + exp + "}") + ".";
        }

        // The BFF service: answers one POST with the body given and hands back what was posted.
        private static string Serve(string answer, Func<string, Response> call, out Response response)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string posted = null;
            var server = new Thread(() =>
            {
                var ctx = listener.GetContext();
                posted = ctx.Request.Url.PathAndQuery + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            server.Start();
            response = call(url);
            server.Join(5000);
            listener.Stop();
            return posted;
        }

        [Fact]
        public void InitiateSession_StoresSettingsAndExchangedRefreshToken_EndSessionRemovesIt()
        {
            string refresh = Jwt(1);
            string posted = Serve("{\"accessToken\":\"a\",\"refreshToken\":\"" + refresh + "\"}",
                url => InitiateSessionCommand.Handle("{\"veBffBaseUri\":\"" + url + "\",\"wust\":\"w1\",\"clientId\":\"c1\"}"), out Response r);

            Assert.Equal(0, r.ErrorCode);
            Assert.Equal("Success", r.Payload);
            Assert.Equal("/auth/exchange-token?scope=offline {\"wust\":\"w1\",\"client_id\":\"c1\"}", posted);
            Assert.Equal("c1", AddinSetting.LocalMachine.Read("veClientId"));
            Assert.Equal(refresh, CredentialManager.ReadCredential(Target).Password);
            Assert.True(new TokenManager("").IsUserSessionActive());

            Response end = SessionEndCommand.Handle("");
            Assert.Equal(0, end.ErrorCode);
            Assert.Null(CredentialManager.ReadCredential(Target));
        }

        [Fact]
        public void InitiateSession_RejectsABadUriAndAnEmptyWust()
        {
            Assert.Equal(-14, InitiateSessionCommand.Handle("{\"veBffBaseUri\":\"not a uri\",\"wust\":\"w\"}").ErrorCode);
            Response r = InitiateSessionCommand.Handle("{\"veBffBaseUri\":\"http://127.0.0.1:9/\",\"wust\":\"\"}");
            Assert.Equal(-16, r.ErrorCode);
            Assert.Equal("Invalid wust token", r.ErrorDesc);
        }

        [Fact]
        public void InitiateSession_FailsWhenTheServiceGivesNoRefreshToken()
        {
            Serve("{}", url => InitiateSessionCommand.Handle("{\"veBffBaseUri\":\"" + url + "\",\"wust\":\"w\"}"), out Response r);
            Assert.Equal(-1, r.ErrorCode);
            Assert.Equal("Failure", r.Payload);
        }

        [Fact]
        public void ReadSetting_ReturnsCloudSettingOrKeyNotFound()
        {
            Response r = ReadSettingCommand.Handle("{\"key\":\"supportUrl\"}");
            Assert.Equal(0, r.ErrorCode);
            Assert.Equal("{\"value\":\"https://support.example/\"}", r.Payload);
            Response missing = ReadSettingCommand.Handle("{\"key\":\"nope\"}");
            Assert.Equal(-18, missing.ErrorCode);
            Assert.Equal("Setting key not found", missing.ErrorDesc);
        }

        [Fact]
        public void UserSession_IsInactiveWithAnExpiredRefreshToken()
        {
            CredentialManager.WriteCredential(Target, "VESessionToken", Jwt(-1), CredentialPersistence.LocalMachine);
            Assert.False(new TokenManager("").IsUserSessionActive());
            CredentialManager.DeleteCredential(Target);
        }
    }
}
