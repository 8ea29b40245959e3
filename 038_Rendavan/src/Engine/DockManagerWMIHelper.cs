using System;
using System.IO;
using Newtonsoft.Json;
using Rendavan.Environment;
using Rendavan.WMI;
using Rendavan.WMI.Dock;

namespace Rendavan.Engine
{
    /// <summary>
    /// The dock firmware package of the current session and its update record: kept in
    /// session\dockpackage.json (so it survives a reboot) and mirrored to the DockManager WMI class.
    /// </summary>
    public class DockManagerWMIHelper
    {
        private static readonly DockManagerWMIHelper instance = new DockManagerWMIHelper();

        private DockPackgeInfo data;

        public static string DataPath = EnvironmentManager.GetAppDataFolder() + "session\\dockpackage.json";

        public static DockManagerWMIHelper Instance
        {
            get { return instance; }
        }

        public void InitializeData(DockPackgeInfo info)
        {
            this.data = info;
        }

        private DockPackgeInfo Data
        {
            get
            {
                if (this.data == null && File.Exists(DataPath))
                {
                    this.data = JsonConvert.DeserializeObject<DockPackgeInfo>(File.ReadAllText(DataPath));
                }
                return this.data;
            }
        }

        public void Save()
        {
            if (Data == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(DataPath));
            File.WriteAllText(DataPath, JsonConvert.SerializeObject(Data));
            if (Data.dockManager != null)
            {
                if (string.IsNullOrEmpty(Data.dockManager.InstanceID))
                {
                    Data.dockManager.InstanceID = Guid.NewGuid().ToString();
                }
                try
                {
                    new CrudWMIRepository<DockManager>().Save(Data.dockManager);
                }
                catch (Exception e)
                {
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info("DockManager WMI save failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The package id of the tracked dock firmware, or an empty string.
        /// </summary>
        public string GetDockPackageID()
        {
            return Data?.packageID ?? string.Empty;
        }

        public string GetDockID()
        {
            return Data?.dockManager?.DockId ?? string.Empty;
        }

        public string GetNewVersion()
        {
            return Data?.dockManager?.NewVersion ?? string.Empty;
        }

        /// <summary>
        /// Records the outcome of the firmware update ("Success"/"Failed", return code, date).
        /// </summary>
        public void Update(string status, string returnCode, string updateDate)
        {
            if (Data?.dockManager == null)
            {
                return;
            }
            Data.dockManager.UpdateStatus = status;
            Data.dockManager.ErrorCode = returnCode;
            Data.dockManager.FWUpdateDate = updateDate;
            Save();
        }

        public void Clear()
        {
            this.data = null;
            if (File.Exists(DataPath))
            {
                File.Delete(DataPath);
            }
        }
    }
}
