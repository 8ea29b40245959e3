// Stand-in for SmartUtilitySDK.Common, the maker's storage engine (not served here), used by
// 025_SmartPerformanceUserAddin. It does the work on this machine: lists the ready drives (sizes in
// KB), deletes or moves the files it is given (joined by "<>") and marks them in the feature's kept
// scan ("DSAZ", "DUFF", "BGFF"). Replies are JSON text.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmartUtilitySDK
{
    public class Common
    {
        private readonly string _addinDataPath;

        public Common(string addinDataPath, string logPath)
        {
            _addinDataPath = addinDataPath;
        }

        public string GetDriveDetails()
        {
            var drives = DriveInfo.GetDrives()
                .Where(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady && d.TotalSize > 0)
                .Select(d => new JObject
                {
                    ["drivename"] = d.Name.Length > 1 && d.Name[1] == ':' ? d.Name.Substring(0, 1) : d.Name,
                    ["drivelabel"] = string.IsNullOrEmpty(d.VolumeLabel) || d.VolumeLabel == d.Name
                        ? (d.DriveType == DriveType.Removable ? "USB Drive" : "Local Disk") : d.VolumeLabel,
                    ["freespace"] = Math.Round(d.AvailableFreeSpace / 1024.0, 2),
                    ["totalspace"] = Math.Round(d.TotalSize / 1024.0, 2),
                });
            return new JArray(drives).ToString();
        }

        /// <summary>The engine keeps no menu of its own here, so there is nothing left open.</summary>
        public string CloseSubMenu(string sCode)
        {
            return new JObject { ["status"] = "completed" }.ToString();
        }

        public string DeleteFiles(string featureCode, string filePaths)
        {
            return Operate(featureCode, filePaths, "deleted", file => File.Delete(file));
        }

        /// <summary>Moves each file into targetFolder, giving it "name (n).ext" where the name is
        /// taken.</summary>
        public string MoveFiles(string featureCode, string filePaths, string targetFolder, string drivePath, string driveType)
        {
            return Operate(featureCode, filePaths, "moved", file =>
            {
                if (!Directory.Exists(targetFolder))
                {
                    throw new DirectoryNotFoundException(targetFolder);
                }
                string name = Path.GetFileNameWithoutExtension(file);
                string target = Path.Combine(targetFolder, Path.GetFileName(file));
                for (int n = 1; File.Exists(target); n++)
                {
                    target = Path.Combine(targetFolder, $"{name} ({n}){Path.GetExtension(file)}");
                }
                File.Move(file, target);
            });
        }

        private string Operate(string featureCode, string filePaths, string state, Action<string> action)
        {
            var store = new ResultStore(_addinDataPath, featureCode);
            var list = new JArray();
            foreach (string file in (filePaths ?? string.Empty).Split(new[] { "<>" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string status;
                if (!File.Exists(file))
                {
                    status = "notexist";
                }
                else
                {
                    try
                    {
                        action(file);
                        store.Mark(file, state);
                        status = "success";
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        status = "failed";
                    }
                }
                list.Add(new JObject { ["filename"] = file, ["status"] = status });
            }
            return new JObject { ["code"] = "success", ["list"] = list }.ToString();
        }
    }
}
