/*
 * Lazily created singleton holding one DeferralContextData, a wrapped DownloadAndInstallRequest,
 * both in memory and as a JSON file in the app-data session folder. Construction loads the file if
 * present; Save overwrites both copies and Clear removes both.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Newtonsoft.Json;
using System;
using System.IO;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.Defer
{
    internal class DeferralContext
    {
        /// <summary>
        /// Built by plain concatenation, so GetAppDataFolder must return a path ending in a
        /// separator.
        /// </summary>
        private readonly string path = EnvironmentManager.GetAppDataFolder() + "session\\" + "deferralContext.json";

        public DeferralContextData Data { get; private set; }

        private static readonly Lazy<DeferralContext> instance = new Lazy<DeferralContext>(() => new DeferralContext());

        private DeferralContext()
        {
            // Without the file, Data stays null until Save is called.
            if (File.Exists(path))
            {
                using (StreamReader file = File.OpenText(path))
                {
                    var content = file.ReadToEnd();
                    Data = JsonConvert.DeserializeObject<DeferralContextData>(content);
                }
            }
        }

        public static DeferralContext Instance()
        {
            return instance.Value;
        }

        public void Clear()
        {
            Data = null;
            File.Delete(path);
        }

        public void Save(DeferralContextData data)
        {
            Data = data;
            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            // File.WriteAllText does not create the session folder; if it is missing this throws.
            File.WriteAllText(path, json);
        }

        public class DeferralContextData
        {
            public DownloadAndInstallRequest downloadAndInstallRequest;
        }
    }
}
