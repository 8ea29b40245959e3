using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.Uds.ClientEvents;
using Evritra.Uds.ClientEvents.Model;
using Xunit;

namespace Tests.EvritraUdsClientEvents
{
    public class EventClientTests
    {
        private static EventClient Build(string dir) =>
            new EventClient.Builder()
                .ForProduct("vantage-windows", "10.2.0")
                .UsingStorage(dir, "uds_telemetry_db")
                .UsingHttp(new FakeHttp())
                .Build();

        [Fact]
        public void LoggedEventsComeBackNewestFirstWithMergedContext()
        {
            var dir = Temp.Dir();
            var client = Build(dir);
            var context = new Context { Product = new ProductContext { ComponentId = "Dashboard", ComponentVersion = "1.0" } };

            client.EventLogger.Log(new ClientEvent("PageView", "Home", new Dictionary<string, string> { ["k"] = "v" }), context);
            client.EventLogger.Log(new[] { new ClientEvent("FeatureClick", "Btn1"), new ClientEvent("FeatureClick", "Btn2") });
            client.EventLogger.Log("TaskRun", "Scan");

            Assert.True(File.Exists(Path.Combine(dir, "uds_telemetry_db.db")));
            var records = client.InfoProvider.GetMostRecentRecords(10).ToList();
            Assert.Equal(new[] { "Scan", "Btn2", "Btn1", "Home" }, records.Select(r => r.Event.Name));
            var home = records.Last();
            Assert.Equal("{\"k\":\"v\"}", home.Event.DataJson);
            Assert.Equal("vantage-windows", home.Context.Product.ProductId);
            Assert.Equal("10.2.0", home.Context.Product.ProductVersion);
            Assert.Equal("Dashboard", home.Context.Product.ComponentId);
            Assert.Null(records.First().Context.Product.ComponentId);
            Assert.Throws<ArgumentOutOfRangeException>(() => client.InfoProvider.GetMostRecentRecords(101));
        }

        [Fact]
        public void InvalidEventsAreRefusedAndNotStored()
        {
            var client = Build(Temp.Dir());

            Assert.Throws<ArgumentNullException>(() => client.EventLogger.Log(new ClientEvent("PageView", "")));
            Assert.Throws<ArgumentOutOfRangeException>(() => client.EventLogger.Log(new ClientEvent("PageView", new string('n', 256))));
            var big = new ClientEvent("PageView", "Home") { DataJson = "\"" + new string('x', 25600) + "\"" };
            Assert.Throws<ArgumentOutOfRangeException>(() => client.EventLogger.Log(big));
            var tooMany = Enumerable.Range(0, 501).Select(i => new ClientEvent("a", "n" + i)).ToList();
            Assert.Throws<ArgumentOutOfRangeException>(() => client.EventLogger.Log(tooMany));
            // One bad event in a list stops the whole list.
            Assert.Throws<ArgumentNullException>(() => client.EventLogger.Log(new[] { new ClientEvent("a", "ok"), new ClientEvent(null, "x") }));

            Assert.False(ClientEvent.Validate(new ClientEvent("a", "b", new string('g', 256)), false));
            Assert.Empty(client.InfoProvider.GetMostRecentRecords(10));
        }

        [Fact]
        public void ContextValidationNeedsProductIdAndVersion()
        {
            Assert.Throws<ArgumentNullException>(() => Context.Validate(new Context()));
            Assert.False(Context.Validate(new Context { Product = new ProductContext("p", " ") }, false));
            Assert.True(Context.Validate(new Context { Product = new ProductContext("p", "1") }));
        }

        [Fact]
        public void BuilderRefusesBadConfiguration()
        {
            var dir = Temp.Dir();
            Assert.Throws<InvalidOperationException>(() => new EventClient.Builder().ForProduct("p", "1").Build());
            Assert.Throws<InvalidOperationException>(() => new EventClient.Builder().ForProduct("", "1").UsingStorage(dir, "db").Build());
            Assert.Throws<DirectoryNotFoundException>(() => new EventClient.Builder().UsingStorage(Path.Combine(dir, "missing"), "db"));
            Assert.Throws<ArgumentException>(() => new EventClient.Builder().UsingStorage(dir, "a/b"));
            Assert.Throws<ArgumentException>(() => new EventClient.Builder().UsingCloud(new Uri("http://example.invalid/p.jwt")));
            Assert.False(File.Exists(Path.Combine(dir, "db.db")));
        }
    }
}
