// Stand-in for SmartUtilitySDK.BigFileFinder, the maker's storage engine (not served here), used by
// 025_SmartPerformanceUserAddin. It does the work on this machine's file system: lists the files under
// a folder (or drive "C" = "C:\") at least as big as the given size, biggest first, and keeps the last
// scan in <addinDataPath>\BGFF.json. File sizes are in bytes. Replies are JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmartUtilitySDK
{
    public class BigFileFinder
    {
        private readonly ResultStore _store;
        private volatile bool _stop;

        public BigFileFinder(string addinDataPath, string logPath)
        {
            _store = new ResultStore(addinDataPath, "BGFF");
        }

        /// <summary>unit: "KB", "MB" or "GB" (anything else counts as bytes).</summary>
        public string GetLargeFiles(string path, int size, string unit)
        {
            _stop = false;
            long factor;
            switch ((unit ?? string.Empty).ToUpperInvariant())
            {
                case "KB": factor = 1L << 10; break;
                case "MB": factor = 1L << 20; break;
                case "GB": factor = 1L << 30; break;
                default: factor = 1; break;
            }
            List<FileInfo> files = FileWalker.Walk(FileWalker.RootOf(path, null), () => _stop);
            if (files == null)
            {
                return new JObject { ["code"] = "stopped" }.ToString();
            }
            var list = new JArray(files.Where(f => f.Length >= size * factor).OrderByDescending(f => f.Length).Select(f => new JObject
            {
                ["filename"] = f.Name,
                ["filepath"] = f.FullName,
                ["filetype"] = FileCategory.TypeOf(f.Name),
                ["filesize"] = f.Length,
                ["filestatus"] = "none",
            }));
            var result = new JObject { ["code"] = "success", ["list"] = list, ["scanpath"] = path };
            _store.Save(result);
            return result.ToString();
        }

        public string GetScanResBigFile()
        {
            return _store.LoadText("code", "list", "scanpath");
        }

        public string StopAnalyzeBigFile()
        {
            _stop = true;
            return new JObject { ["status"] = "completed" }.ToString();
        }
    }
}
