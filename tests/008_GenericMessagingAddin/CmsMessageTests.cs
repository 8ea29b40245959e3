using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evritra.Modern.Notifications.Toast;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using GenericMessagingAddin;
using GenericMessagingAddin.Entry;
using GenericMessagingAddin.Services;
using GenericMessagingAddin.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Stubs.Servers;
using Xunit;

namespace Tests.GenericMessagingAddin
{
    /// <summary>
    /// The add-in with its CMS server on 127.0.0.1 (CmsServerUrl): config.xml naming one digest and
    /// the P-384 key (ECCPUBLICBLOB) that signs it, and the digest, a token of two messages signed
    /// here. The messages' app counts as installed (HKCR\AppUserModelId).
    /// </summary>
    [Collection("GenericMessagingAddin")]
    public class CmsMessageTests : IDisposable
    {
        private const string First = "11111111-1111-1111-1111-111111111111", Second = "22222222-2222-2222-2222-222222222222", LastDay = "33333333-3333-3333-3333-333333333333";
        private const string Aumid = @"AppUserModelId\E046963F.EvritraCompanion_k1h2ywk1493x8!App";
        private static readonly ECDomainParameters Curve = new ECDomainParameters(NistNamedCurves.GetByName("P-384"));
        private readonly AsymmetricCipherKeyPair _key = NewKey();
        private readonly LocalWebServer _server = new LocalWebServer(Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid().ToString("N")));
        private readonly IAddin _addin;

        public CmsMessageTests()
        {
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null,
                new Dictionary<string, string> { ["OOBEQuietPeriodMessageSettings"] = "{\"MaxOOBEQuietPeriodDays\":30}" });
            _addin = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly)).GetExportedValues<IAddin>().Single(a => a.Name == "GenericMessagingAddin");
            Registry.ClassesRoot.CreateSubKey(Aumid).Dispose();
            string folder = Path.Combine(_server.Root, "enm", "sift", "msgs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config-3.4.xml"), "<AddinConfiguration><Categories><Category id=\"Marketing\" /></Categories><Cloud><CmsDigests><Digest name=\"d1\" /></CmsDigests><MessagePublicKey>" + PublicBlob() + "</MessagePublicKey></Cloud></AddinConfiguration>");
            File.WriteAllText(Path.Combine(folder, "d1"), "{\"payload\":{\"issuer\":\"cms\",\"audience\":\"vantage\",\"metadata\":{\"token\":\"" + Token(_key.Private) + "\"}}}");
            Registry.SetValue(Constants.MessagingRegistryKey, MessagingEngine.ServerUrlValueName, _server.BaseUrl);
            MessagingEngine.GetInstance().InitializeAsync(true).Wait();
        }

        public void Dispose()
        {
            _server.Dispose();
            Registry.ClassesRoot.DeleteSubKey(Aumid, false);
            Registry.SetValue(Constants.MessagingRegistryKey, MessagingEngine.ServerUrlValueName, "");
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Curve, new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private string PublicBlob()
        {
            var q = ((ECPublicKeyParameters)_key.Public).Q;
            return Convert.ToBase64String(BitConverter.GetBytes(0x33534345).Concat(BitConverter.GetBytes(48))
                .Concat(BigIntegers.AsUnsignedByteArray(48, q.AffineXCoord.ToBigInteger())).Concat(BigIntegers.AsUnsignedByteArray(48, q.AffineYCoord.ToBigInteger())).ToArray());
        }

        private static string Message(string id, string end = "01/01/2100", string text = "Hi") => "{\"id\":\"" + id + "\",\"title\":\"T\",\"category\":\"Marketing\",\"formatVersion\":\"1.2.1\",\"requestRequired\":\"true\",\"ignoreCategoryThrottleControl\":true," +
            "\"appUserModelId\":\"E046963F.EvritraCompanion_k1h2ywk1493x8!App\",\"packageFamilyName\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"," +
            "\"displayStartDate\":\"01/01/2020\",\"displayEndDate\":\"" + end + "\",\"templateData\":\"<toast><visual><binding template='ToastGeneric'><text>" + text + "</text></binding></visual></toast>\"}";

        private static string Token(AsymmetricKeyParameter key)
        {
            string input = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"ES384\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(
                "{\"iss\":\"cms\",\"aud\":\"vantage\",\"exp\":4102444800,\"messages\":[" + Message(First) + "," + Message(Second, text: "Hi %Price%") + "," +
                Message(LastDay, DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture)) + "]}"));
            var signer = new ECDsaSigner();
            signer.Init(true, key);
            var rs = signer.GenerateSignature(DigestUtilities.CalculateDigest("SHA-384", Encoding.ASCII.GetBytes(input)));
            return input + "." + Base64Url(BigIntegers.AsUnsignedByteArray(48, rs[0]).Concat(BigIntegers.AsUnsignedByteArray(48, rs[1])).ToArray());
        }

        private JObject Messaging(string command, string payload)
        {
            return JObject.Parse(_addin.HandleRequest(new Request { Contract = "SystemManagement.Messaging", Command = command, Payload = payload }, r => { }).Payload);
        }

        [Fact]
        public void QueueMessage_SignedCmsMessage_IsShownAsToast()
        {
            var result = Messaging("Queue-Message", "{\"Id\":\"" + First + "\",\"AssociatedApp\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"}");

            Assert.Equal("Success", (string)result["result"]);
            Assert.Equal("Displayed", (string)result["description"]);
        }

        [Fact]
        public void QueueMessage_OnItsLastDisplayDay_IsShown()
        {
            var result = Messaging("Queue-Message", "{\"Id\":\"" + LastDay + "\",\"AssociatedApp\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"}");

            Assert.Equal("Displayed", (string)result["description"]);
        }

        [Fact]
        public void TriggerMessage_AnswersToastId_DismissHidesTheLiveToast()
        {
            var result = Messaging("Trigger-Message", "{\"Id\":\"" + Second + "\",\"AssociatedApp\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"}");
            Assert.Equal("Success", (string)result["result"]);
            Assert.True(SpinWait.SpinUntil(() => ModernToast.Shown.Any(), 5000));

            Assert.Equal("Success", (string)Messaging("Dismiss-Message", "{\"ToastDialogId\":\"" + result["toastDialogId"] + "\"}")["result"]);
        }

        [Fact]
        public void TriggerMessage_PriceSubstitution_IsShownAsGiven()
        {
            var result = Messaging("Trigger-Message", "{\"Id\":\"" + Second + "\",\"AssociatedApp\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\",\"resources\":[{\"key\":\"Price\",\"value\":\"$0.99\"}]}");

            Assert.True(SpinWait.SpinUntil(() => ModernToast.Shown.Values.Any(x => x.Contains("Hi $0.99")), 5000));
            Messaging("Dismiss-Message", "{\"ToastDialogId\":\"" + result["toastDialogId"] + "\"}");
        }

        [Fact]
        public void AddCmsNotification_ShippedCategoryTable_AddsTheMessage()
        {
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(AddinEntry).Assembly.Location), "cloudsettings", "GenericMessagingAddin.json");
            AddinEnvironment.CloudSettings["CategoryConversionConfig"] = (string)JObject.Parse(File.ReadAllText(shipped))["CategoryConversionConfig"];
            Response r = _addin.HandleRequest(new Request { Contract = "NotificationCenter", Command = "Add-CMSNotification",
                Payload = "{\"version\":\"2\",\"data\":{\"Id\":\"" + First + "\",\"AssociatedApp\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"}}" }, _ => { });
            Assert.Equal(0, r.ErrorCode);
        }

        [Fact]
        public void DigestSignature_OnlyTheConfiguredKeyPasses()
        {
            Assert.True(JwtHelper.IsJsonSigned(Token(_key.Private), "cms", "vantage", PublicBlob()));
            Assert.False(JwtHelper.IsJsonSigned(Token(NewKey().Private), "cms", "vantage", PublicBlob()));
        }
    }
}
