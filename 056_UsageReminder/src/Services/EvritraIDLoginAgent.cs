using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using Evritra.Modern.CoreTypes.Models.AppTagList;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using EvritraContract = Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using UsageReminder.Model;
using UsageReminder.Utilities;
using Evritra.Account.SSO;
using Evritra.Account.SSO.Response;
using Microsoft.Win32;

namespace UsageReminder.Services
{
    /// <summary>
    /// This class evaluates the need of displaying the Evritra ID notification
    /// and appends the notification if necessary.
    /// </summary>
    public class EvritraIDLoginAgent
    {
        /// <summary>
        /// Current stack of information about Usage Reminder notifications
        /// </summary>
        private readonly InformationStack _infoStack;

        /// <summary>
        /// file size limitation.
        /// </summary>
        private long EvritraIDSettingsFileSizeByteLimit = 1000;
        
        /// <summary>
        /// Creates an instance of EvritraIDLoginAgent
        /// </summary>
        /// <param name="infoStack">Current stack of information</param>
        public EvritraIDLoginAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
        }

        /// <summary>
        /// Updates the registry to indicate that the notification 
        /// has already been.
        /// </summary>
        internal void UpdateRegistry(String evritraIDNotificationDate)
        {
            EvritraIDLoginRegistryAgent evritraIDRegistryAgent = new EvritraIDLoginRegistryAgent();
            evritraIDRegistryAgent.SetRegistryValues(evritraIDNotificationDate, DateTime.Now.ToString(Constants.DateTimeFormat));
        }

        /// <summary>
        /// Checks whether Evritra Vantage has already been launched
        /// </summary>
        private bool IsVantageFirstLaunched()
        {
            if (Directory.Exists(Constants.VantageLogFolder))
            {
                Logger.Log(Logger.Level.Info, "Vantage have already launched.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a Evritra ID login notification message
        /// and records the notification date.
        /// </summary>
        /// <returns>Returns a populated notification object.</returns>
        internal Notification GetNotifications()
        {
            // Unlike EvritraIDAgent, this always returns a populated notification and records the
            // date, so it must only be called after ShouldRun returns true.
            Notification notification = new Notification();

            EvritraIDLoginRegistryAgent evritraIdRegAgent = new EvritraIDLoginRegistryAgent();

            
            Logger.Log(Logger.Level.Info, "Add EvritraID Login Message.");
            notification.Id = Constants.EvritraIDLoginMessageID;
            UpdateRegistry(Constants.EvritraIDNotifiedDate);

            return notification;
        }

        /// <summary>
        /// Gets the value from hkey local machine registry key.
        /// </summary>
        /// <param name="settingName">The setting name to get.</param>
        /// <returns>The fetched value from the registry key.</returns>
        private object GetADKeyValue(string settingName)
        {
            object settingValue = null;
            RegistryKey adminKey = null;

            try
            {
                // Reads only the 64- or 32-bit view that matches this process; a missing key gives
                // null, which callers treat as no policy.
                adminKey = Registry.LocalMachine.OpenSubKey(Constants.EvritraADRegistrySubKey);

                if (adminKey != null)
                {
                    settingValue = adminKey.GetValue(settingName);
                }
            }
            catch (Exception ex)
            {
                // Any registry failure is logged and treated as no policy, which leaves the
                // feature enabled.
                Logger.Log(Logger.Level.Info, "Unable to detect if AD disabled messenger via HKLM. " + ex.Message);
            }
            finally
            {
                if (adminKey != null)
                {
                    adminKey.Close();
                }
            }

            return settingValue;
        }

        /// <summary>
        ///  Checks the Evritra ID sign-in state to decide if the message should be shown.
        /// </summary>
        /// <returns>True if the message should be shown, false otherwise.</returns>
        private bool IsSettingEnabled()
        {
            bool showNotification = false;
            try
            {
                // 3.7 Evritra ID User Story:  Sign In Nag Function
                EvritraIDLoginRegistryAgent evritraIdRegAgent = new EvritraIDLoginRegistryAgent();
                // A stored login value of "1" records that a token was seen, so the first run
                // after a sign-out shows the prompt at once.
                if (CheckTokenExist(Constants.GarneVelAppID))
                {
                    evritraIdRegAgent.SetRegistryValues(Constants.EvritraIDLoginValue, "1");
                    showNotification = false;

                    Logger.Log(Logger.Level.Info, "Evritra ID is login, will not show the Evritra ID login message.");
                }
                else
                {

                    Logger.Log(Logger.Level.Info, "Evritra ID is logout, check the value");
                    string loginValue = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDLoginValue);
                    // An empty value means no sign-in state has ever been recorded; the prompt is
                    // shown and the state becomes "0" (signed out).
                    if (string.IsNullOrEmpty(loginValue))
                    {
                        showNotification = true;
                        evritraIdRegAgent.SetRegistryValues(Constants.EvritraIDLoginValue, "0");

                        Logger.Log(Logger.Level.Info, "Never login Evritra ID and it's the first time check it, show the message.");
                    }
                    else
                    {
                        // A non-numeric stored value throws here; the catch below then returns
                        // false.
                        if (Convert.ToInt32(loginValue) == 1)
                        {
                            showNotification = true;

                            Logger.Log(Logger.Level.Info, "Evritra ID logout, and it is the first day to check it, show meesage.");
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Info, "Evritra ID logout, check the notifiy date.");

                            string EvritraIDNotifiedDate = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDNotifiedDate);
                            // Whole calendar days are compared by date, so a display late
                            // yesterday counts as 1 day. An empty stored date converts to the
                            // minimum date and gives a very large difference, but the empty check
                            // below still blocks it.
                            int timeDiff = (System.DateTime.Now.Date - Convert.ToDateTime(EvritraIDNotifiedDate).Date).Days;
                            if (!String.IsNullOrEmpty(EvritraIDNotifiedDate) && timeDiff >= 7)
                            {
                                showNotification = true;
                            }
                            else
                            {
                                showNotification = false;

                                Logger.Log(Logger.Level.Info, "Evritra ID logout, but will not show it this time by the regular.");
                            }
                        }
                        // Saving "0" means later signed-out runs fall back to the 7-day interval
                        // instead of showing immediately.
                        evritraIdRegAgent.SetRegistryValues(Constants.EvritraIDLoginValue, "0");
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad date or number in the registry, results in the
                // prompt not being shown.
                Logger.Log(Logger.Level.Error, "Get Evritra ID Login registry value fail, exception " + ex.Message);
            }

            return showNotification;
        }

        /// <summary>
        /// Gets the value from registry key to determine if ad setting is enabled.
        /// </summary>
        /// <param name="settingsKey">The setting to get the value from.</param>
        /// <returns>True if the setting is enabled.</returns>
        private bool IsADPoliceEnabled(string settingsKey)
        {
            object adminValue = GetADKeyValue(Constants.EvritraIDFeatureID);

            // Only a stored value of "0" disables the feature; a missing key or any other value
            // leaves it enabled. The settingsKey argument is not used.
            if (adminValue != null && adminValue.ToString().Equals("0"))
            {
                Logger.Log(Logger.Level.Info, "Evritra ID AD police is disable.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the notification should be shown.
        /// </summary>
        /// <returns>
        /// If the notification should be shown, returns true.
        /// </returns>
        internal bool ShouldRun()
        {
            bool showNotification = false;

            // Check if machine's firstrun time is valid or not
            showNotification = MachineInfoChecker.IsFirstRunMachineTimeValid();
            if (showNotification)
            {
                // Check if user has launched Vantage before
                if (!IsVantageFirstLaunched())
                {
                    showNotification = false;
                    Logger.Log(Logger.Level.Info, "The user has never launched Vantage, will not show the Evritra ID login message.");
                }
                else
                {
                    showNotification = true;
                }
            }

            // Check if internet is connected
            if (showNotification)
            {
                if (!InternetChecker.IsInternetConnected())
                {
                    showNotification = false;
                    Logger.Log(Logger.Level.Info, "The internet is not connected, will not show the Evritra ID login message.");
                }
                else
                {
                    showNotification = true;
                }
            }

            if (showNotification)
            {
                // check if AD Police setting
                if (!IsADPoliceEnabled(Constants.EvritraIDFeatureID))
                {
                    showNotification = false;
                    Logger.Log(Logger.Level.Info, "Evritra ID AD police is disable, will not show the Evritra ID login message.");
                }
                else
                {
                    showNotification = true;
                }
            }

            if (showNotification)
            {
                // check if the Evritra ID switch from internal is disabled.
                // if it is disable then shouldn't show message
                if (!IsEvritraIDEnabled())
                {
                    showNotification = false;
                    Logger.Log(Logger.Level.Info, "Evritra ID is disable, will not show the Evritra ID login message.");
                }
                else
                {
                    showNotification = true;
                }
            }

            if (showNotification)
            {
                // Check the Evritra ID sign-in state and the notification interval
                showNotification = IsSettingEnabled();
            }

            return showNotification;
        }

        /// <summary>
        /// Is Evritra ID enable switch turn on in Evritra ID.
        /// </summary>
        /// <returns></returns>
        private bool IsEvritraIDEnabled()
        {
            bool isEvritraIDEnable = false;

            string isEvritraIDFeatureEnabled = "";

            try
            {
                string evritraIDSettingsFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), //LocalAppData Path
                @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\EvritraID_User_Settings.xml");

                FileInfo file = new FileInfo(evritraIDSettingsFilePath);

                // A missing or oversized file disables the feature.
                if (!file.Exists || file.Length > EvritraIDSettingsFileSizeByteLimit)
                {
                    Logger.Log(Logger.Level.Error, "Failed to read EvritraID_User_Settings file.");
                    return isEvritraIDEnable;
                }

                string fileContent = File.ReadAllText(evritraIDSettingsFilePath);

                if (!String.IsNullOrEmpty(fileContent))
                {
                    // DTD processing is prohibited and no resolver is used, so the file cannot
                    // pull in external entities.
                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null,
                        CheckCharacters = false,
                        IgnoreWhitespace = true
                    };

                    using (var xmlReader = XmlReader.Create(new StringReader(fileContent), xmlReaderSettings))
                    {
                        xmlReader.MoveToContent();

                        XElement xmlRoot = XElement.Load(xmlReader);

                        // Only a direct child of the root element is read; a missing element
                        // leaves the value empty, which counts as disabled.
                        var isEvritraIDFeatureEnabledValue = xmlRoot.Element("IsEvritraIDFeatureEnabled")?.Value;
                        if (!string.IsNullOrEmpty(isEvritraIDFeatureEnabledValue))
                        {
                            isEvritraIDFeatureEnabled = isEvritraIDFeatureEnabledValue;

                            Logger.Log(Logger.Level.Info, "Evritra ID feature enable: " + isEvritraIDFeatureEnabled);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "EvritraIDLoginAgent.IsEvritraIDEnabled exception: " + ex.Message);
            }

            // Compared case-insensitively, so "True" and "TRUE" both enable the feature; the empty
            // default, used when the file is unreadable, gives false.
            isEvritraIDEnable = (isEvritraIDFeatureEnabled.ToLowerInvariant().Equals("true")) ? true : false;

            return isEvritraIDEnable;
        }

        /// <summary>
        /// Check if the token exist for an  appID
        /// </summary>
        /// <returns></returns>
        public bool CheckTokenExist(String appID)
        {
            bool tokenExists = false;
            try
            {
                Logger.Log(Logger.Level.Info, "AppID:" + appID + " Enter CheckTokenExist");
                CheckTokenResponse ssoResponse = new EvritraIdSSO(appID).TokenExists();

                // A failed or null response is treated as no token, which counts as signed out.
                if (ssoResponse != null && ssoResponse.success)
                {
                    tokenExists = ssoResponse.tokenExists;

                }
                else if (ssoResponse != null)
                {
                    Logger.Log(Logger.Level.Info, "SSO TokenExists fail, status is " + ssoResponse.status.ToString());
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "SSO TokenExists fail, response is null");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "AppID:" + appID + " Failed to call CheckTokenExist, " + ex.Message.ToString());
            }

            return tokenExists;
        }
    }
}
