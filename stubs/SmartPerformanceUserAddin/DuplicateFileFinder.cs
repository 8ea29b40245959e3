// Stand-in for SmartUtilitySDK.DuplicateFileFinder, the maker's storage engine (not served here), used
// by 025_SmartPerformanceUserAddin. It does the work on this machine's file system: files of the asked
// categories under a folder that have the same size and the same SHA-256 content are duplicates. The
// last scan is kept in <addinDataPath>\DUFF.json. Sizes are in bytes. Replies are JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace SmartUtilitySDK
{
    public class DuplicateFileFinder
    {
        private readonly ResultStore _store;
        private volatile bool _stop;

        public DuplicateFileFinder(string addinDataPath, string logPath)
        {
            _store = new ResultStore(addinDataPath, "DUFF");
        }

        /// <summary>The categories it can search, each with status true.</summary>
        public string DuplicateInitialLoad()
        {
            return new JArray(FileCategory.All.Select(c => new JObject { ["category"] = c, ["status"] = true })).ToString();
        }

        /// <summary>categoryFilters: "name|true&lt;&gt;name|false"; only the categories flagged true
        /// are searched.</summary>
        public string AnalyzeDuplicateFiles(string folder, string categoryFilters)
        {
            _stop = false;
            var wanted = new HashSet<string>((categoryFilters ?? string.Empty)
                .Split(new[] { "<>" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('|'))
                .Where(p => p.Length < 2 || p[1].Equals("true", StringComparison.OrdinalIgnoreCase))
                .Select(p => p[0]));
            List<FileInfo> files = FileWalker.Walk(folder, () => _stop);
            if (files == null)
            {
                return new JObject { ["code"] = "stopped" }.ToString();
            }
            var groups = new List<List<FileInfo>>();
            foreach (var sameSize in files.Where(f => f.Length > 0 && wanted.Contains(FileCategory.Of(f.Name))).GroupBy(f => f.Length).Where(g => g.Count() > 1))
            {
                var byHash = new Dictionary<string, List<FileInfo>>();
                foreach (FileInfo file in sameSize)
                {
                    if (_stop)
                    {
                        return new JObject { ["code"] = "stopped" }.ToString();
                    }
                    string hash = Hash(file);
                    if (hash == null)
                    {
                        continue;
                    }
                    if (!byHash.TryGetValue(hash, out var same))
                    {
                        byHash[hash] = same = new List<FileInfo>();
                    }
                    same.Add(file);
                }
                groups.AddRange(byHash.Values.Where(g => g.Count > 1));
            }
            var list = new JArray();
            foreach (string category in FileCategory.All.Where(wanted.Contains))
            {
                var duplicates = groups.SelectMany(g => g).Where(f => FileCategory.Of(f.Name) == category).ToList();
                list.Add(new JObject
                {
                    ["category"] = category,
                    ["totalsize"] = duplicates.Sum(f => f.Length),
                    ["filelist"] = new JArray(duplicates.Select(f => new JObject
                    {
                        ["filename"] = f.Name,
                        ["filepath"] = f.FullName,
                        ["filetype"] = FileCategory.TypeOf(f.Name),
                        ["fileextension"] = f.Extension,
                        ["filesize"] = f.Length,
                        ["filestatus"] = "none",
                    })),
                });
            }
            var result = new JObject { ["code"] = "success", ["list"] = list, ["scanpath"] = folder };
            _store.Save(result);
            return result.ToString();
        }

        public string StopAnalyzeDuplicateFile()
        {
            _stop = true;
            return new JObject { ["status"] = "completed" }.ToString();
        }

        public string GetScanResDuplicateFiles()
        {
            return _store.LoadText("code", "list", "scanpath");
        }

        private static string Hash(FileInfo file)
        {
            try
            {
                using (var sha = SHA256.Create())
                using (FileStream stream = file.OpenRead())
                {
                    return Convert.ToBase64String(sha.ComputeHash(stream));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
