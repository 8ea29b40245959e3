/*
 * Keeps the last seen subscription status as an XML file under local application data and reports
 * changes as metrics. UpdateSavedSubscriptionStatus loads the saved copy into
 * preSubscriptionStatus and compares the expired, trial and registration flags. On a change it
 * writes the new status, then sends one metric per flag that differs. SendSubscriptionChangeMetric
 * relies on the preSubscriptionStatus that the comparison just set, so the two must run in that
 * order within one update. A missing or unreadable file counts as a change and sends all three
 * metrics.
 */
using System;
using System.IO;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using SecurityCenter.Utilities;
using Evritra.VantageService.Utilities;
using System.Xml;
using System.Xml.Serialization;

namespace SecurityCenter.Services.SecurityCenterProducts
{
    class McAfeeSubscriptionData
    {
        private string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\Vantage\AddinData\RenveVel\");
        //For legacy version < v4.2.27.0
        private string legacyDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\ImController\PluginData\EvritraCompanionAppPlugin\");
        private string dataFileName = "McAfeeSubscriptionData.xml";

        /// <summary>
        /// Holds the status loaded during the latest comparison, or null when no readable saved
        /// file existed.
        /// </summary>
        private McAfeeSubscriptionStatus preSubscriptionStatus;

        public void UpdateSavedSubscriptionStatus(McAfeeSubscriptionStatus mcAfeeSubscription)
        {
            if (CheckIfSubscriptionStatusChanged(mcAfeeSubscription))
            {
                // Saving comes before the metrics. A failed save is only logged, so the metrics
                // are still sent and the next call compares against the old file again.
                SaveSubscriptionData(mcAfeeSubscription);
                SendSubscriptionChangeMetric(mcAfeeSubscription);
            }
        }

        private bool CheckIfSubscriptionStatusChanged(McAfeeSubscriptionStatus mcAfeeSubscription)
        {
            bool isChanged = false;

            // Re-read from disk on every update rather than cached between calls.
            preSubscriptionStatus = LoadSavedSubscriptionStatus();

            if (preSubscriptionStatus == null)
            {
                isChanged = true;
            }
            else 
            {
                // Only these three flags count, so changes to days left, package details or other
                // fields cause no save. Both the saved and the new status need non-null
                // ExpiryDetails and RegistrationDetails; a null one throws here, outside any
                // catch.
                if (preSubscriptionStatus.ExpiryDetails.IsExpired != mcAfeeSubscription.ExpiryDetails.IsExpired ||
                    preSubscriptionStatus.ExpiryDetails.IsTrial != mcAfeeSubscription.ExpiryDetails.IsTrial ||
                    preSubscriptionStatus.RegistrationDetails.IsRegistrationComplete != mcAfeeSubscription.RegistrationDetails.IsRegistrationComplete)
                {
                    isChanged = true;
                }
            }

           return isChanged;
        }


        private McAfeeSubscriptionStatus LoadSavedSubscriptionStatus()
        {
            McAfeeSubscriptionStatus mcAfeeSubscription = null;
            string savedFile = dataFolder + "\\" + dataFileName;
            string legacyDatafolder = legacyDataFolder + "\\" + dataFileName;

            // One-time migration: the legacy file is copied only when the new-location file is
            // missing, after creating the folder.
            if (!File.Exists(savedFile) && File.Exists(legacyDatafolder))
            {
                Directory.CreateDirectory(dataFolder);
                File.Copy(legacyDatafolder, savedFile);
            }
            if (File.Exists(savedFile))
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(McAfeeSubscriptionStatus));
                    // The reader rejects DTDs and resolves no external resources while parsing the
                    // saved file.
                    var readerSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null 
                    };

                    using (var reader = XmlReader.Create(savedFile, readerSettings))
                    {
                        mcAfeeSubscription = (McAfeeSubscriptionStatus)xmlSerializer.Deserialize(reader);
                    }
                }
                catch (Exception ex)
                {
                    // Read or parse failures are logged at Info and return null, which the caller
                    // treats as a change.
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Info, "LoadSavedSubscriptionStatus Failed, file path: " + savedFile + ", error message: " + ex.Message);
                }
            }

            return mcAfeeSubscription;

        }

        private void SaveSubscriptionData(McAfeeSubscriptionStatus mcAfeeSubscription)
        {
            string path = dataFolder + "\\" + dataFileName;
            try
            {
                Directory.CreateDirectory(dataFolder);
                // XmlWriter.Create creates the file or replaces an existing one at this path.
                using (XmlWriter writer = XmlWriter.Create(path))
                {
                    var xmlSerializer = new XmlSerializer(typeof(McAfeeSubscriptionStatus));
                    xmlSerializer.Serialize(writer, mcAfeeSubscription);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Info,  "SaveSubscriptionData failed, file path: " + path + ", error message: "+ ex.Message);
            }
        }

        private void SendSubscriptionChangeMetric(McAfeeSubscriptionStatus mcAfeeSubscription)
        {
            try
            {
                // Send registation status change.
                if (preSubscriptionStatus == null ||
                   mcAfeeSubscription.RegistrationDetails.IsRegistrationComplete != preSubscriptionStatus.RegistrationDetails.IsRegistrationComplete)
                {
                    // Example: saved expired false, trial true, registered true; new expired
                    // false, trial false, registered true. Only the second check fires and sends
                    // TrialStatus with Paid.
                    string status = mcAfeeSubscription.RegistrationDetails.IsRegistrationComplete ? "Registered" : "NotRegistered";
                    MetricCollection.McAfeeSubscriptionChange("RegistrationStatus", status);
                }
                // Send trial or paid status change.
                if (preSubscriptionStatus == null ||
                   mcAfeeSubscription.ExpiryDetails.IsTrial != preSubscriptionStatus.ExpiryDetails.IsTrial)
                {
                    string status = mcAfeeSubscription.ExpiryDetails.IsTrial ? "Trial" : "Paid";
                    MetricCollection.McAfeeSubscriptionChange("TrialStatus", status);
                }
                // send expire status change.
                if (preSubscriptionStatus == null ||
                   mcAfeeSubscription.ExpiryDetails.IsExpired != preSubscriptionStatus.ExpiryDetails.IsExpired)
                {
                    string status = mcAfeeSubscription.ExpiryDetails.IsExpired ? "Expired" : "Active";
                    MetricCollection.McAfeeSubscriptionChange("ExpiryStatus", status);
                }
            }
            catch (Exception ex)
            {
                // Any exception while comparing or sending is logged and swallowed, so the file
                // may already be saved with no metric sent.
                LogUtil.Logger.Error("SendSubscriptionChangeMetric failed for exception: " + ex.Message);
            }
        }
    }
}
