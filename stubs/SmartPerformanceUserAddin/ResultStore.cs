// Part of the stand-in for the storage engine SmartUtilitySDK (the maker's library, not served here),
// used by 025_SmartPerformanceUserAddin: keeps each feature's last scan as JSON in the add-in's data
// folder (<feature code>.json), so the last result outlives the process, and marks the files that a
// delete or move has handled.
using System;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SmartUtilitySDK
{
    internal class ResultStore
    {
        private readonly string _file;

        public ResultStore(string addinDataPath, string featureCode)
        {
            // The callers join Windows paths with '\'; on this machine that is the separator too.
            string folder = (addinDataPath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            _file = Path.Combine(folder, featureCode + ".json");
        }

        public JObject Load()
        {
            return File.Exists(_file) ? JObject.Parse(File.ReadAllText(_file)) : null;
        }

        public void Save(JObject result)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, result.ToString());
        }

        /// <summary>The stored result, or a "noresult" code when no scan has been kept.</summary>
        public string LoadText(params string[] keep)
        {
            JObject stored = Load();
            if (stored == null)
            {
                return new JObject { ["code"] = "noresult" }.ToString();
            }
            var result = new JObject();
            foreach (string key in keep)
            {
                if (stored[key] != null)
                {
                    result[key] = stored[key];
                }
            }
            return result.ToString();
        }

        /// <summary>Sets "filestatus" on each stored file entry whose full path is the given one.</summary>
        public void Mark(string fullPath, string status)
        {
            JObject stored = Load();
            if (stored == null)
            {
                return;
            }
            foreach (JObject entry in stored.SelectTokens("$..filepath").Select(t => t.Parent.Parent))
            {
                if (string.Equals(FullPathOf(entry), fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    entry["filestatus"] = status;
                }
            }
            Save(stored);
        }

        /// <summary>"filepath" holds the whole path, except in the disk analyzer's entries, where it
        /// holds the folder and "filename" the name without its type.</summary>
        public static string FullPathOf(JObject entry)
        {
            if (entry["category"] == null)
            {
                return entry["filepath"].ToString();
            }
            string type = entry["filetype"].ToString();
            string name = entry["filename"].ToString();
            return Path.Combine(entry["filepath"].ToString(), "File".Equals(type) ? name : name + "." + type);
        }
    }
}
