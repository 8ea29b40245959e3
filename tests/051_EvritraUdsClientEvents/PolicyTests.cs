using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents;
using Evritra.Uds.ClientEvents.Utilities;
using Xunit;

namespace Tests.EvritraUdsClientEvents
{
    public class PolicyTests
    {
        private const string Policy = "{\"products\":[{\"id\":\"Vantage-Windows\",\"ableness\":\"enabled\",\"samplingPercentage\":50," +
            "\"endpoints\":[{\"id\":\"uds\",\"ableness\":\"Enabled\",\"aggregation\":\"name\",\"path\":\"https://uds.example.invalid/events\"}]}]}";

        private static string Jwt(string json) =>
            "eyJhbGciOiJFUzM4NCJ9." + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".c2ln";

        private static EventClient Build(string dir, FakeHttp http, bool fakeValidator = true)
        {
            var b = new EventClient.Builder().ForProduct("vantage-windows", "10.2.0").UsingStorage(dir, "uds_telemetry_db").UsingHttp(http);
            return (fakeValidator ? b.UsingValidator(new FakeValidator()) : b).Build();
        }

        [Fact]
        public async Task PolicyIsFetchedCachedWithEtagAndReusedOn304()
        {
            var dir = Temp.Dir();
            var http = new FakeHttp { PolicyAnswer = new HttpResult(200, Jwt(Policy)) { HeaderEtag = "\"v1\"" } };
            var policy = await Build(dir, http).InfoProvider.GetEventPolicyAsync();

            var product = policy.Products.Single();
            Assert.Equal(50, product.SamplingPercentage);
            Assert.Equal(Evritra.Uds.ClientEvents.Model.AggregationMethod.Name, product.Endpoints.Single().Aggregation);
            Assert.Null(http.SentEtags.Single());

            // A second client on the same store asks with the stored ETag and keeps the stored policy on 304.
            var http2 = new FakeHttp { PolicyAnswer = new HttpResult(304, null) };
            var client2 = Build(dir, http2);
            var again = await client2.InfoProvider.GetEventPolicyAsync();
            Assert.Equal("\"v1\"", http2.SentEtags.Single());
            Assert.Equal("Vantage-Windows", again.Products.Single().Id);
            Assert.Equal("\"v1\"", (await client2.InfoProvider.GetPolicyRecord()).ETag);
        }

        [Fact]
        public async Task UnsignedPolicyIsRefusedAndNotStored()
        {
            var http = new FakeHttp { PolicyAnswer = new HttpResult(200, Jwt(Policy)) { HeaderEtag = "\"v1\"" } };
            var client = Build(Temp.Dir(), http, fakeValidator: false);

            Assert.Null(await client.InfoProvider.GetEventPolicyAsync());
            Assert.Null(await client.InfoProvider.GetPolicyRecord());
            Assert.False(JwtUtility.ValidateEcdsaJwtSignature(Jwt(Policy), Constants.SdkSericesPublicKeyProd));
        }
    }
}
