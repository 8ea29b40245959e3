using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rendavan.Beans;
using Rendavan.Environment;

namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// Keeps the update history in the engine's data folder (UpdateHistory.json), one entry per
    /// update.
    /// </summary>
    public class UpdateHistoryRecorder
    {
        private static readonly object instanceLock = new object();
        private static UpdateHistoryRecorder instance;

        public static UpdateHistoryRecorder Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new UpdateHistoryRecorder();
                    }
                    return instance;
                }
            }
        }

        public static string HistoryFilePath
        {
            get { return EnvironmentManager.GetAppDataFolder() + "UpdateHistory.json"; }
        }

        /// <summary>
        /// The text a status is stored under: the words the engine's steps record
        /// (UpdateHistoryManager.SaveUpdateHistory), else the status's name.
        /// </summary>
        public static string ParseStatus(UpdateStatus status)
        {
            switch (status)
            {
                case UpdateStatus.INSTALL_SUCCESSFUL: return "InstallSuccess";
                case UpdateStatus.INSTALL_FAILED: return "InstallFailed";
                case UpdateStatus.DOWNLOAD_FAILED: return "DownloadFailed";
                case UpdateStatus.CANCELED: return "Canceled";
                default: return status.ToString();
            }
        }

        public void RecordUpdateInstallationResult(Update update, UpdateStatus status)
        {
            Record(update, ParseStatus(status), string.Empty);
        }

        /// <summary>
        /// Adds an entry, or replaces the entry of the same update (its latest status).
        /// </summary>
        public void Record(Update update, string status, string errorCode)
        {
            lock (instanceLock)
            {
                List<DetailedUpdateHistory> list = Load();
                list.RemoveAll(h => h.Id == update.Id);
                list.Add(new DetailedUpdateHistory
                {
                    Id = update.Id,
                    Title = update.Title,
                    Version = update.Package != null ? update.Package.Version : null,
                    Status = status,
                    ErrorCode = errorCode,
                    Date = DateTime.Now.ToString("s"),
                    InstallDate = update.InstallDate != 0 ? update.InstallDate : DateTime.Now.Ticks,
                    Crc = update.XMLSHA256,
                    HardwareId = update.HardwareId,
                    PackageName = update.Package?.Name,
                    PackageDesc = update.Title,
                    PackageSize = update.DownloadSize.ToString(),
                    PackageReleaseDate = update.Package?.ReleaseDate != null ? update.Package.ReleaseDate.Date.ToString("s") : null,
                    RebootType = update.Package?.Reboot != null ? update.Package.Reboot.Type.ToString() : null
                });
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryFilePath));
                File.WriteAllText(HistoryFilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
            }
        }

        public DetailedUpdateHistory[] GetUpdateHistory()
        {
            lock (instanceLock)
            {
                return Load().ToArray();
            }
        }

        public DetailedUpdateHistory SelectById(string id)
        {
            lock (instanceLock)
            {
                return Load().FirstOrDefault(h => h.Id == id);
            }
        }

        /// <summary>
        /// The entries by update id.
        /// </summary>
        public Dictionary<string, DetailedUpdateHistory> GetList()
        {
            lock (instanceLock)
            {
                var list = new Dictionary<string, DetailedUpdateHistory>();
                foreach (DetailedUpdateHistory h in Load())
                {
                    list[h.Id] = h;
                }
                return list;
            }
        }

        public void Delete(string id)
        {
            lock (instanceLock)
            {
                List<DetailedUpdateHistory> list = Load();
                if (list.RemoveAll(h => h.Id == id) > 0)
                {
                    File.WriteAllText(HistoryFilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
                }
            }
        }

        /// <summary>
        /// When an update was last installed ("s" format), or "" when none was.
        /// </summary>
        public string GetLastInstalledTime()
        {
            string[] installed = { ParseStatus(UpdateStatus.INSTALL_SUCCESSFUL), ParseStatus(UpdateStatus.INSTALLED) };
            lock (instanceLock)
            {
                List<DateTime> times = Load().Where(h => installed.Contains(h.Status)).Select(h => new DateTime(h.InstallDate)).ToList();
                return times.Count == 0 ? string.Empty : times.Max().ToString("s");
            }
        }

        private List<DetailedUpdateHistory> Load()
        {
            if (!File.Exists(HistoryFilePath))
            {
                return new List<DetailedUpdateHistory>();
            }
            return JsonConvert.DeserializeObject<List<DetailedUpdateHistory>>(File.ReadAllText(HistoryFilePath)) ?? new List<DetailedUpdateHistory>();
        }
    }
}
