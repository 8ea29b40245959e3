using System;
using System.Management;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;

namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// Writes the steps of an update (Applicable, InstallSuccess, InstallFailed...) into the
    /// update history, and exports the history to WMI (class Evritra_SystemUpdate) for
    /// management tools.
    /// </summary>
    public class UpdateHistoryManager
    {
        private const string WmiClass = "Evritra_SystemUpdate";

        public void SaveUpdateHistory(Update update, string status, string errorCode = "")
        {
            try
            {
                UpdateHistoryRecorder.Instance.Record(update, status, errorCode);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SaveUpdateHistory exception: " + e.Message);
            }
        }

        /// <summary>
        /// One WMI instance per history entry; WMI failures are logged.
        /// </summary>
        public void ExportUpdateHistoryToWmi()
        {
            try
            {
                using (ManagementClass mc = new ManagementClass(new ManagementScope(@"root\Evritra"), new ManagementPath(WmiClass), null))
                {
                    foreach (DetailedUpdateHistory h in UpdateHistoryRecorder.Instance.GetUpdateHistory())
                    {
                        using (ManagementObject mo = mc.CreateInstance())
                        {
                            mo["PackageId"] = h.Id;
                            mo["Title"] = h.Title;
                            mo["Version"] = h.Version;
                            mo["Status"] = h.Status;
                            mo["InstalledDate"] = h.Date;
                            mo.Put();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("ExportUpdateHistoryToWmi exception: " + e.Message);
            }
        }
    }
}
