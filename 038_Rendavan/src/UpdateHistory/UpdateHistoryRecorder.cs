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
    /// update and status.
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
        /// The text a status is stored under.
        /// </summary>
        public static string ParseStatus(UpdateStatus status)
        {
            return status.ToString();
        }

        public void RecordUpdateInstallationResult(Update update, UpdateStatus status)
        {
            Record(update, ParseStatus(status), string.Empty);
        }

        /// <summary>
        /// Adds an entry, or replaces the entry of the same update and status.
        /// </summary>
        public void Record(Update update, string status, string errorCode)
        {
            lock (instanceLock)
            {
                List<DetailedUpdateHistory> list = Load();
                list.RemoveAll(h => h.Id == update.Id && h.Status == status);
                list.Add(new DetailedUpdateHistory
                {
                    Id = update.Id,
                    Title = update.Title,
                    Version = update.Package != null ? update.Package.Version : null,
                    Status = status,
                    ErrorCode = errorCode,
                    Date = DateTime.Now.ToString("s")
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
