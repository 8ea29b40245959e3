// Stand-in for the Windows Runtime type Windows.Storage.ApplicationData (Windows only), used by 028_DraneVo.
// LocalSettings are kept in <LocalApplicationData>/Evritra/Vantage/AddinData/<program name>/LocalSettings.json; LocalFolder is that folder.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static readonly Lazy<ApplicationData> _current = new Lazy<ApplicationData>(() => new ApplicationData());

        private readonly string _settingsFile;

        private ApplicationData()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Evritra", "Vantage", "AddinData", AppDomain.CurrentDomain.FriendlyName);
            Directory.CreateDirectory(folder);
            LocalFolder = new StorageFolder(folder);
            _settingsFile = Path.Combine(folder, "LocalSettings.json");
            LocalSettings = new ApplicationDataContainer(string.Empty, Save);
            if (File.Exists(_settingsFile))
            {
                try
                {
                    LocalSettings.Load(JObject.Parse(File.ReadAllText(_settingsFile)));
                }
                catch (Exception)
                {
                    // A damaged file starts empty settings, as a reset store would.
                }
            }
        }

        public static ApplicationData Current => _current.Value;

        public ApplicationDataContainer LocalSettings { get; }

        public StorageFolder LocalFolder { get; }

        private void Save()
        {
            lock (this)
            {
                File.WriteAllText(_settingsFile, LocalSettings.ToJson().ToString());
            }
        }
    }
}
