using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.GetItemsToScan;
using NormeVik.Core.Enums;
using NormeVik.Core.Utils;
using Xunit;

namespace Tests.NormeVikCore
{
    public class DataTypesTests
    {
        /// <summary>A stored result writes its scan date in UTC with a Z and reads the same instant back.</summary>
        [Fact]
        public void StoredCategoryWritesScanDateInUtcAndReadsItBack()
        {
            var category = new StorableCategory
            {
                Id = "storage",
                ScanDate = new DateTimeOffset(2020, 1, 1, 10, 0, 0, TimeSpan.FromHours(2)),
                Information = new CategoryInformation { Id = "storage", Groups = new List<Group> { new Group { Id = "0", Udi = "u1" } } },
                Response = new ScanResponse { PercentageComplete = 100, GroupResults = new List<GroupResult>
                    { new GroupResult { Id = "0", TestResults = new List<TestResult> { new TestResult { Id = "TEST_A", Result = TestResultType.Fail } } } } }
            };

            string text = JsonConvert.SerializeObject(category);
            var json = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            Assert.Equal("2020-01-01T08:00:00Z", (string)json["scanDate"]);
            Assert.Equal(3, (int)json["response"]["groupResults"][0]["testResultList"][0]["result"]);

            var back = JsonConvert.DeserializeObject<PreviousResults>($"{{\"modulesResults\":[{text}]}}").modulesResults.Single();
            Assert.Equal(category.ScanDate, back.ScanDate);
            Assert.Equal("u1", back.Information.Groups[0].Udi);
            Assert.Equal("", JObject.Parse(JsonConvert.SerializeObject(new StorableCategory()))["scanDate"]);
        }

        /// <summary>A V3 items-to-scan request carries the modules and the tests asked for in each.</summary>
        [Fact]
        public void ItemsToScanRequestV3ReadsModulesAndTheirTests()
        {
            var request = JsonConvert.DeserializeObject<ItemsToScanRequestV3>(
                "{\"testGroup\":1,\"lang\":\"en\",\"modules\":[{\"module\":\"CPU\",\"tests\":[{\"name\":\"TEST_X\"}]}]}");

            IItemsToScanRequest asRequest = request;
            Assert.Equal(TestType.Extended, request.TestGroup);
            Assert.Equal("TEST_X", request.Modules.Single().Tests.Single().Name);
            Assert.NotNull(asRequest);
            Assert.Equal(new[] { "cpu" }, JsonConvert.DeserializeObject<ItemsToScanRequest>("{\"modules\":[\"cpu\"]}").Modules);
        }

        /// <summary>Names on the wire stay as the front end reads them, whatever name the code uses.</summary>
        [Fact]
        public void EnumsKeepTheirWireNames()
        {
            var health = new Dictionary<ComplementaryInformationEntryKeys, string>
                { { ComplementaryInformationEntryKeys.Health, "86" }, { ComplementaryInformationEntryKeys.Degraded, "false" } };
            Assert.Equal("{\"capacity\":\"86\",\"degraded\":\"false\"}", JsonConvert.SerializeObject(health));
            Assert.Equal("\"fail\"", JsonConvert.SerializeObject(ConfigureAddinResult.Error));
            Assert.Equal("\"noData\"", JsonConvert.SerializeObject(AlertTypesEnums.NoData));
            Assert.Equal("\"InitTypeStandard\"", JsonConvert.SerializeObject(ServerInitModeType.InitTypeStandard));
            Assert.Equal(ServerInitModeType.AsElevatedUser, JsonConvert.DeserializeObject<ServerInitModeType>("\"AsElevatedUser\""));
        }

        /// <summary>
        /// The summary of a scan is the most relevant status of its tests: error above fail above
        /// cancel above pass, and a skipped test below all of them.
        /// </summary>
        [Fact]
        public void SummaryStatusesRankByRelevance()
        {
            SummaryResultStatusEnums Most(params string[] statuses) => statuses
                .Select(s => { Enum.TryParse(s, true, out SummaryResultStatusEnums r); return r; }).Max();

            Assert.Equal(SummaryResultStatusEnums.FAIL, Most("skip", "pass", "failed"));
            Assert.Equal(SummaryResultStatusEnums.ERROR, Most("fail", "error", "canceled"));
            Assert.Equal(SummaryResultStatusEnums.PASS, Most("skip", "passed"));
            Assert.True(SummaryResultStatusEnums.SKIP < SummaryResultStatusEnums.WARNING);
        }

        /// <summary>A copy shares no list with the original.</summary>
        [Fact]
        public void DeepCopyDetachesNestedLists()
        {
            var original = new CategoryInformation { Id = "cpu", Groups = new List<Group> { new Group { Id = "0" } } };
            var copy = original.DeepCopy();
            copy.Groups.Clear();
            Assert.Single(original.Groups);
            Assert.Equal("cpu", copy.Id);
        }
    }
}
