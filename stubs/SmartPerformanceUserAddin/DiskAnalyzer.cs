// Stand-in for SmartUtilitySDK.DiskAnalyzer, the maker's storage engine (not served here), used by
// 025_SmartPerformanceUserAddin. It does the work on this machine's file system: sizes the drives
// ("C" stands for "C:\") or folders it is given by category and by type, keeps the last scan in
// <addinDataPath>\DSAZ.json and lists its files. Sizes are in bytes. Replies are JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmartUtilitySDK
{
    public class DiskAnalyzer
    {
        private readonly ResultStore _store;
        private volatile bool _stop;

        public DiskAnalyzer(string addinDataPath, string logPath)
        {
            _store = new ResultStore(addinDataPath, "DSAZ");
        }

        /// <summary>Used space of the user's own folders, and the rest of the fixed drives' used
        /// space as "Others".</summary>
        public string GetPCStorage()
        {
            var folders = new Dictionary<string, Environment.SpecialFolder>
            {
                { "Documents", Environment.SpecialFolder.MyDocuments },
                { "Pictures", Environment.SpecialFolder.MyPictures },
                { "Videos", Environment.SpecialFolder.MyVideos },
                { "Music", Environment.SpecialFolder.MyMusic },
                { "Desktop", Environment.SpecialFolder.DesktopDirectory },
            };
            var list = new JArray();
            long known = 0;
            var seen = new HashSet<string>();
            foreach (var folder in folders)
            {
                string path = Environment.GetFolderPath(folder.Value);
                long size = seen.Add(path) ? FileWalker.SizeOf(path) : 0;
                known += size;
                list.Add(new JObject { ["category"] = folder.Key, ["size"] = size });
            }
            long used = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Sum(d => d.TotalSize - d.TotalFreeSpace);
            list.Add(new JObject { ["category"] = FileCategory.Others, ["size"] = Math.Max(0, used - known) });
            return list.ToString();
        }

        public string AnalyzeDisk(string drivePath, string driveType)
        {
            _stop = false;
            var files = new JArray();
            foreach (string entry in drivePath.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<FileInfo> found = FileWalker.Walk(FileWalker.RootOf(entry, driveType), () => _stop);
                if (found == null)
                {
                    return new JObject { ["code"] = "stopped" }.ToString();
                }
                foreach (FileInfo file in found)
                {
                    string type = FileCategory.TypeOf(file.Name);
                    files.Add(new JObject
                    {
                        ["filename"] = type == "File" ? file.Name : Path.GetFileNameWithoutExtension(file.Name),
                        ["filepath"] = file.DirectoryName,
                        ["filetype"] = type,
                        ["filesize"] = file.Length,
                        ["category"] = FileCategory.Of(file.Name),
                    });
                }
            }
            var list = new JArray(FileCategory.All.Select(c => new JObject
            {
                ["category"] = c,
                ["size"] = files.Where(f => (string)f["category"] == c).Sum(f => (long)f["filesize"]),
            }));
            var result = new JObject { ["code"] = "success", ["list"] = list, ["scanpath"] = drivePath };
            _store.Save(new JObject(result) { ["files"] = files });
            return result.ToString();
        }

        public string GetScanResDiskAnalyzer()
        {
            return _store.LoadText("code", "list", "scanpath");
        }

        public string StopAnalyzeDisk()
        {
            _stop = true;
            return new JObject { ["status"] = "completed" }.ToString();
        }

        /// <summary>The sizes of the file types in one category of the last scan.</summary>
        public string GetSubCategoryList(string category)
        {
            var types = Files().Where(f => (string)f["category"] == category)
                .GroupBy(f => ((string)f["filetype"]).ToLowerInvariant())
                .Select(g => new JObject { ["category"] = g.Key, ["size"] = g.Sum(f => (long)f["filesize"]) });
            return new JArray(types).ToString();
        }

        /// <summary>The files of one type in the last scan that no delete or move has handled.</summary>
        public string GetFileList(string fileType)
        {
            var files = Files().Where(f => string.Equals((string)f["filetype"], fileType, StringComparison.OrdinalIgnoreCase))
                .Select(f => new JObject { ["filename"] = f["filename"], ["filepath"] = f["filepath"], ["filetype"] = f["filetype"], ["filesize"] = f["filesize"] });
            return new JArray(files).ToString();
        }

        private IEnumerable<JObject> Files()
        {
            JObject stored = _store.Load();
            return (stored?["files"] as JArray)?.OfType<JObject>().Where(f => f["filestatus"] == null) ?? Enumerable.Empty<JObject>();
        }
    }
}
