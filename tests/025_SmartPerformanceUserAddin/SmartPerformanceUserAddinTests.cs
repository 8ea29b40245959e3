using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using SmartPerformanceUserAddin.Service;
using Xunit;

namespace Tests.SmartPerformanceUserAddin
{
    /// <summary>
    /// The add-in loaded through MEF by its Name, as the host loads it, scanning a folder made for
    /// each test: two equal videos, one big and one small text file.
    /// </summary>
    [Collection("SmartPerformanceUserAddin")]
    public class SmartPerformanceUserAddinTests : IDisposable
    {
        private readonly IAddin _addin;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "spua-" + Guid.NewGuid().ToString("N"));

        public SmartPerformanceUserAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartPerformanceUserAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartPerformanceUserAddin");
            Directory.CreateDirectory(Path.Combine(_root, "a"));
            Directory.CreateDirectory(Path.Combine(_root, "b"));
            var video = new byte[3 << 20];
            new Random(1).NextBytes(video);
            File.WriteAllBytes(Path.Combine(_root, "a", "big.mp4"), video);
            File.WriteAllBytes(Path.Combine(_root, "b", "copy.mp4"), video);
            File.WriteAllText(Path.Combine(_root, "a", "note.txt"), "hello");
        }

        public void Dispose() => Directory.Delete(_root, true);

        private JToken Call(string contract, string command, object payload)
        {
            Response response = _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = JObject.FromObject(payload).ToString() }, r => { });
            Assert.True(response.ErrorCode == 0, response.ErrorDesc);
            return JToken.Parse(response.Payload);
        }

        private string P(params string[] parts) => Path.Combine(new[] { _root }.Concat(parts).ToArray());

        [Fact]
        public void DiskAnalyzer_SizesCategories_ListsTypes_AndDeletes()
        {
            var result = Call("SmartUtility.DiskAnalyzer", "LaunchAnalyze", new { folders = new[] { _root }, folderType = "Folder" });
            Assert.Equal("Success", (string)result["resultCode"]);
            Assert.Equal(6 << 20, (double)result["categoryInfos"].Single(c => (string)c["category"] == "Videos")["size"]);

            var types = Call("SmartUtility.DiskAnalyzer", "GetFileTypeInfos", new { category = "Videos" });
            Assert.Equal("mp4", (string)types["fileTypeInfos"].Single()["fileType"]);
            var page = Call("SmartUtility.DiskAnalyzer", "GetFiles", new { fileType = "mp4", pageNumber = 9, pageSize = 1 });
            Assert.Equal(2, (int)page["totalPages"]);
            Assert.Equal(2, (int)page["pageNumber"]);

            var deleted = Call("SmartUtility.DiskAnalyzer", "DeleteFiles", new { files = new[] { P("a", "note.txt") } });
            Assert.Equal(1, (int)deleted["successCount"]);
            Assert.False(File.Exists(P("a", "note.txt")));
            Assert.Equal("Completed", (string)Call("SmartUtility", "GetStatus", new { })["featureList"][0]["status"]);
        }

        [Fact]
        public void DuplicateFinder_FindsEqualFiles_AndMarksTheDeletedOne()
        {
            var scan = Call("SmartUtility.DuplicateFileFinder", "Scan", new { folder = _root, categories = new[] { "Videos", "Documents" } });
            Assert.Equal("Success", (string)scan["resultCode"]);
            Assert.Equal("Videos", (string)scan["categoryInfos"].Single()["category"]);

            Call("SmartUtility.DuplicateFileFinder", "DeleteFiles", new { files = new[] { P("b", "copy.mp4") } });
            var files = Call("SmartUtility.DuplicateFileFinder", "GetFiles", new { category = "Videos", pageNumber = 1, pageSize = 10 })["fileItems"];
            Assert.Equal(2, files.Count());
            Assert.Equal("deleted", (string)files.Single(f => (string)f["filePath"] == P("b", "copy.mp4"))["operatedState"]);
        }

        [Fact]
        public void LargeFileFinder_KeepsFilesOverTheSize_AndRefusesAMoveIntoTheSameFolder()
        {
            Assert.Equal("Success", (string)Call("SmartUtility.LargeFileFinder", "Scan", new { folderType = "Folder", folders = new[] { _root }, size = 1 })["resultCode"]);
            var files = Call("SmartUtility.LargeFileFinder", "GetFiles", new { pageNumber = 1, pageSize = 10 })["fileItems"];
            Assert.Equal(new[] { "big.mp4", "copy.mp4" }, files.Select(f => (string)f["fileName"]).OrderBy(n => n));

            var moved = Call("SmartUtility.LargeFileFinder", "MoveFiles", new { files = new[] { P("a", "big.mp4"), P("b", "copy.mp4") }, targetFolder = P("a") });
            Assert.Equal(1, (int)moved["successCount"]);
            Assert.Equal(1, (int)moved["failCount"]);
            Assert.True(File.Exists(P("a", "copy.mp4")));
        }

        [Fact]
        public void Reset_MakesTheKeptResultExpired()
        {
            Call("SmartUtility.DuplicateFileFinder", "Scan", new { folder = _root, categories = new[] { "Videos" } });
            Assert.True((bool)Call("SmartUtility.DuplicateFileFinder", "Reset", new { }));
            Assert.Equal("Expired", (string)Call("SmartUtility.DuplicateFileFinder", "GetScanResult", new { })["resultCode"]);
            Assert.Empty(Call("SmartUtility.DuplicateFileFinder", "GetFiles", new { category = "Videos", pageNumber = 1, pageSize = 10 })["fileItems"]);
        }

        [Fact]
        public void Errors_MissingFolder_NothingToCancel_UnknownCommand()
        {
            Assert.Equal("FolderNotExist", (string)Call("SmartUtility.DiskAnalyzer", "LaunchAnalyze", new { folders = new[] { P("none") }, folderType = "Folder" })["resultCode"]);
            Assert.Equal("noTaskRunning", (string)Call("SmartUtility.LargeFileFinder", "CancelScan", new { })["result"]);
            Response unknown = _addin.HandleRequest(new Request { Contract = "SmartUtility", Command = "Nope" }, r => { });
            Assert.Equal(404, unknown.ErrorCode);
        }

        [Fact]
        public void ScanTime_IsFreshForOneHourOnly()
        {
            Assert.True(TimestampManager.IsWithinOneHour(DateTime.UtcNow.AddMinutes(-59)));
            Assert.False(TimestampManager.IsWithinOneHour(DateTime.UtcNow.AddMinutes(-61)));
            Assert.False(TimestampManager.IsWithinOneHour(DateTime.UtcNow.AddMinutes(5)));
        }
    }
}
