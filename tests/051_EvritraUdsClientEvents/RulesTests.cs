using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services;
using Evritra.Uds.ClientEvents.Services.Endpoints;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Tests.EvritraUdsClientEvents
{
    public class RulesTests
    {
        private static readonly Context Ctx = new Context { Product = new ProductContext("vantage-windows", "10.2.0") };

        private static EventRecord Rec(int id, string action, string name, DateTime at, string data = null) =>
            new EventRecord { InternalId = id, Event = new ClientEvent(action, name) { Timestamp = at, DataJson = data }, Context = Ctx };

        [Fact]
        public void VersionAndSamplingRules()
        {
            Assert.False(FilterLogic.IsRequiredVersionSufficient("1.10", "1.9.5"));
            Assert.True(FilterLogic.IsRequiredVersionSufficient("v1.2", "1.2.0"));
            Assert.True(FilterLogic.IsRequiredVersionSufficient(null, ""));
            Assert.False(FilterLogic.IsApplicableWithinSamplingRate("device", 0));
            Assert.True(FilterLogic.IsApplicableWithinSamplingRate("device", 100));
            Assert.False(FilterLogic.IsApplicableWithinSamplingRate(null, 50));
        }

        [Fact]
        public void VersionWithoutDigitsFailsTheCheck()
        {
            Assert.False(FilterLogic.IsRequiredVersionSufficient("1.0", null));
            Assert.False(FilterLogic.IsRequiredVersionSufficient("1.0", "beta"));
        }

        [Fact]
        public void PolicyListsFilterEventsAndStripData()
        {
            var t = DateTime.UtcNow;
            var records = new[]
            {
                Rec(1, "PageView", "Home", t, "{\"a\":1}"), Rec(2, "FeatureClick", "Btn", t, "{\"b\":2}"),
                Rec(3, "FeatureClick", "Secret", t), Rec(4, "TaskRun", "Scan", t),
            };
            var policy = new ProductPolicy
            {
                AllowedActions = new[] { "pageview", "FEATURECLICK" },
                UnallowedEventNames = new[] { "secret" },
                AllowedActionsWithData = new[] { "PageView" },
            };

            var kept = FilterLogic.FilterEventsByPolicy(records, policy).ToList();

            Assert.Equal(new[] { 1, 2 }, kept.Select(r => r.InternalId));
            Assert.Equal("{\"a\":1}", kept[0].Event.DataJson);
            Assert.Null(kept[1].Event.DataJson);
        }

        [Fact]
        public void AggregationByNameCountsOnlyTheSameEventOnTheSameDay()
        {
            var day = new DateTime(2025, 1, 5, 10, 0, 0, DateTimeKind.Utc);
            var records = new[]
            {
                Rec(1, "FeatureClick", "Btn", day.AddYears(-1)), Rec(2, "FeatureClick", "Btn", day),
                Rec(3, "FeatureClick", "Btn", day.AddHours(2)), Rec(4, "ab", "c", day), Rec(5, "a", "bc", day),
            };

            var bundle = EventAggregator.Aggregate(EventAggregator.BundleByContext(records).Single(), AggregationMethod.Name);

            Assert.Equal(new[] { 1, 3, 4, 5 }, bundle.Events.Select(e => e.InternalId));
            var btn = bundle.Events.ElementAt(1);
            Assert.Equal(2, btn.Aggregation.Count);
            // Uploaded form: firstTime is the earliest event of the group.
            var json = JsonTools.Serialize(new UdsEvent(btn));
            Assert.Contains("\"firstTime\":\"2025-01-05T10:00:00.0000000Z\"", json);
            Assert.Contains("\"lastTime\":\"2025-01-05T12:00:00.0000000Z\"", json);
        }

        [Fact]
        public void ContextsWhoseFieldsJoinAlikeAreBundledApart()
        {
            var t = DateTime.UtcNow;
            var a = new EventRecord { InternalId = 1, Event = new ClientEvent("PageView", "Home") { Timestamp = t }, Context = new Context { Product = new ProductContext("app1", "2.0") } };
            var b = new EventRecord { InternalId = 2, Event = new ClientEvent("PageView", "Home") { Timestamp = t }, Context = new Context { Product = new ProductContext("app", "12.0") } };

            Assert.Equal(2, EventAggregator.BundleByContext(new[] { a, b }).Count());
        }

        [Fact]
        public async Task OversizedPostIsSplitAndFailuresAreClassified()
        {
            var big = "\"" + new string('x', 20000) + "\"";
            var events = Enumerable.Range(1, 150).Select(i => Rec(i, "PageView", "Home", DateTime.UtcNow, big)).ToList();
            var http = new FakeHttp();
            var agent = new UdsSyncAgent(http, NullLogger.Instance);
            var path = new Uri("https://uds.example.invalid/events");

            Assert.Equal(SendResult.Success, await agent.SendAsync(new[] { new BundledEventRecord(Ctx, events) }, path));
            Assert.True(http.Posts.Count > 1);
            Assert.All(http.Posts, p => Assert.True(Encoding.Unicode.GetByteCount(p) < Constants.MaxUdsPostSizeInBytes));
            Assert.Equal(150, http.Posts.Sum(p => Regex.Matches(p, "\"interaction\"").Count));

            var one = new[] { new BundledEventRecord(Ctx, events.Take(1)) };
            http.PostAnswer = _ => new HttpResult(503, null);
            Assert.Equal(SendResult.ServerProblem, await agent.SendAsync(one, path));
            http.PostAnswer = _ => new HttpResult(400, null);
            Assert.Equal(SendResult.ClientProblem, await agent.SendAsync(one, path));
        }

        [Fact]
        public async Task EventTooBigForOnePostIsSentWithoutAnEmptyPost()
        {
            var huge = "\"" + new string('x', 2700000) + "\"";
            var http = new FakeHttp();
            var one = new[] { new BundledEventRecord(Ctx, new[] { Rec(1, "PageView", "Home", DateTime.UtcNow, huge) }) };

            Assert.Equal(SendResult.Success, await new UdsSyncAgent(http, NullLogger.Instance).SendAsync(one, new Uri("https://uds.example.invalid/events")));
            Assert.All(http.Posts, p => Assert.Contains("\"interaction\"", p));
        }

        [Fact]
        public void StoredDatesComeBackAsUtc()
        {
            var repo = new SyncHistoryRepository(new EventDatabase(System.IO.Path.Combine(Temp.Dir(), "t.db"), NullLogger.Instance));
            var at = new DateTime(2025, 1, 5, 10, 0, 0, DateTimeKind.Utc);
            repo.AddRecord(new SyncRecord { OccuredAt = at, AllSuccess = true, LastSyncedItem = 7, Stats = new SyncStats() });

            var back = repo.GetWhereToResumeFrom();

            Assert.Equal(DateTimeKind.Utc, back.OccuredAt.Kind);
            Assert.Equal(at, back.OccuredAt);
            Assert.Equal(7, back.LastSyncedItem);
        }

        [Fact]
        public void RsmbTableIsParsedAfterItsHeader()
        {
            var table = new List<byte> { 1, 0x1B, 1, 0, 1, 2, 0, 3 };
            table.AddRange(new byte[16]);
            table.AddRange(new byte[] { 6, 4, 5 });
            table.AddRange(Encoding.ASCII.GetBytes("Evritra\0Model X\0SN123\0SKU9\0Fam\0\0"));
            table.AddRange(new byte[] { 3, 9, 2, 0, 1, 0x8A, 0, 0, 0 });   // enclosure 0x0A with the chassis-lock bit
            table.AddRange(Encoding.ASCII.GetBytes("Evritra\0\0"));
            table.AddRange(new byte[] { 127, 4, 3, 0, 0, 0 });
            var rsmb = new List<byte> { 0, 3, 4, 0 };
            rsmb.AddRange(BitConverter.GetBytes(table.Count));
            rsmb.AddRange(table);

            var info = SmbiosUtility.ParseRsmbFirmwareTable(rsmb.ToArray());

            Assert.Equal("Evritra", info.Type1Manufacturer);
            Assert.Equal("Model X", info.Type1Model);
            Assert.Equal("SN123", info.Type1SerialNumber);
            Assert.Equal("Fam", info.Type1Family);
            Assert.Equal("Notebook", info.Type3EnclosureType);
        }
    }
}
