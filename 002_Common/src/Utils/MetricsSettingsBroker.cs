/*
 * Reads two telemetry consent choices and returns them as JSON inside a Response. One is the
 * user's welcome-page choice from a per-user registry value; the other is the device choice
 * recorded during OOBE in userchoices.xml. Each source maps "true" or "false", ignoring case, to
 * Enabled or Disabled, and anything else to NotSet. In the XML, checkbox3's value wins, and
 * checkbox2's value counts only when the SHA-256 of its label appears in the space-separated
 * TelemetryLabelHash cloud setting. XML errors are logged and yield NotSet, while a registry error
 * makes GetMetricsSettings return ErrorCode -1.
 */
using System;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using System.Xml;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common.PayloadTypes.Vantage.Telemetry;

namespace Common.Utils
{
    /// <summary>
    /// Utils to handle Metrics Settings data
    /// </summary>
    public class MetricsSettingsBroker
    {
        /*
            [Use Telemetry Metrics] setting:
               Registry:          HKEY_USERS\SID\Software\Evritra\VantageService
               Entry:             EvritraWelcomeMetrics
               Value:             [true|false]
         
            Device metrics choice made during OOBE:
               XML File:          %WINDIR%\System32\OOBE\Info\userchoices.xml
               XML Properties:    /oobe/oemdata/checkbox3/value
                                  /oobe/oemdata/checkbox2/value
                                  /oobe/oemdata/checkbox2/label
         */

        private const string CheckBox3ValueXPath = "/oobe/oemdata/checkbox3/value";
        /// <summary>
        /// Checkbox2's value is read together with its label, because the label's hash decides
        /// whether the value is trusted.
        /// </summary>
        private const string CheckBox2ValueXPath = "/oobe/oemdata/checkbox2/value";
        private const string CheckBox2DescXPath = "/oobe/oemdata/checkbox2/label";
        private static string UserChoiceXmlPath { get => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "OOBE", "Info"), "userchoices.xml"); }

        /// <summary>
        /// Get Settings key value
        /// </summary>
        /// <returns></returns>
        public Response GetMetricsSettings()
        {
            // Both settings are read inside this try, so an exception from either one fails the
            // whole response.
            try
            {
                var metricsSettingsGetResponse = new MetricsSettingsGetResponse()
                {
                    FreMetricsSettings = GetFreMetricsSettings(),
                    DeviceMetricsSettings = GetDeviceMetricsSettings()
                };

                // Success is signalled by ErrorCode 0, and the two settings travel serialized as
                // JSON in Payload.
                return new Response()
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Payload = metricsSettingsGetResponse.ToJson(),
                    Type = 0
                };
            }
            catch(Exception ex)
            {
                Logger.Error($"Exception occurs while GetMetricsSettings. ErrMsg: {ex.Message}");
                return new Response()
                {
                    ErrorCode = -1,
                    ErrorDesc = "Failed to get metrics settings"
                };
            }
        }

        /// <summary>
        /// Returns null for a null document, an empty XPath, a missing node or an XPath error, so
        /// callers only need a null check.
        /// </summary>
        private static string GetXmlValue(XmlDocument doc, string xpath)
        {
            if (doc == null || string.IsNullOrEmpty(xpath))
            {
                return null;
            }

            try
            {
                return doc.SelectSingleNode(xpath)?.InnerText;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Exception while GetXmlValue. XPATH: {xpath}. ErrMsg: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Only exact "true" or "false", ignoring case, count as configured. A padded value such as
        /// " true" or a null is treated as not configured.
        /// </summary>
        private static bool IsSettingsConfigured(string settingsValue)
        {
            return ("true".Equals(settingsValue, StringComparison.OrdinalIgnoreCase)  || "false".Equals(settingsValue, StringComparison.OrdinalIgnoreCase));
        }

        private MetricsSettings GetDeviceMetricsSettings()
        {
            MetricsSettings deviceMetricsSettings = MetricsSettings.NotSet;

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(UserChoiceXmlPath);

                // Check if CheckBox3.Value has a valid value
                string settingsValue = string.Empty;
                // Both values are read up front, but checkbox2 is consulted only when checkbox3 is
                // not configured.
                string checkBox3Value = GetXmlValue(xmlDoc, CheckBox3ValueXPath);
                string checkBox2Value = GetXmlValue(xmlDoc, CheckBox2ValueXPath);

                if (IsSettingsConfigured(checkBox3Value))
                {
                    settingsValue = checkBox3Value;
                }
                else if (IsSettingsConfigured(checkBox2Value))
                {
                    // CheckBox2.Value is only used when the hash of its label is listed in the cloud settings
                    var checkBox2DescriptionValue = GetXmlValue(xmlDoc, CheckBox2DescXPath);
                    // An empty or missing label hashes to an empty string, and the label check
                    // below rejects that case anyway.
                    string checkBox2DescHash = GetSha256Hash(checkBox2DescriptionValue);

                    var cloudChkBehavior = AddinEnvironment.CloudSettings["TelemetryLabelHash"];
                    // The cloud value is split on spaces and each hash trimmed, then compared
                    // ignoring case. The lowercase hex from GetSha256Hash therefore also matches
                    // hashes written in uppercase.
                    if (!string.IsNullOrEmpty(checkBox2DescriptionValue) && !string.IsNullOrEmpty(cloudChkBehavior) && cloudChkBehavior.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).Any(x => x.Trim().Equals(checkBox2DescHash, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        settingsValue = checkBox2Value;
                    }
                }

                // settingsValue stays empty when neither checkbox qualifies, so the default branch
                // leaves the result NotSet.
                switch (settingsValue?.ToLowerInvariant())
                {
                    case "true":
                        deviceMetricsSettings = MetricsSettings.Enabled;
                        break;
                    case "false":
                        deviceMetricsSettings = MetricsSettings.Disabled;
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.Warn($"Exception while GetDeviceMetricsSettings. ErrMsg: {ex.Message}");
            }

            return deviceMetricsSettings;
        }

        private MetricsSettings GetFreMetricsSettings()
        {
            MetricsSettings frePageSettings = MetricsSettings.NotSet;

            var registryHelper = new RegistryHelper();
            // Reads the per-user key of the logged-on user under HKEY_USERS, built from the id
            // returned by Helper.GetLogonUserId.
            var keyPath = @"HKEY_USERS\" + Helper.GetLogonUserId() + @"\Software\Evritra\VantageService";
            var welcomeMetricsSetting = registryHelper.QueryValue(keyPath, "EvritraWelcomeMetrics", false);
            // A missing value arrives as null and falls to the default branch, leaving NotSet.
            switch (welcomeMetricsSetting?.ToLowerInvariant())
            {
                case "true":
                    frePageSettings = MetricsSettings.Enabled;
                    break;
                case "false":
                    frePageSettings = MetricsSettings.Disabled;
                    break;
                default:
                    break;
            }

            return frePageSettings;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text and returns 64 lowercase hex characters. Null, empty
        /// input and failures all return an empty string.
        /// </summary>
        private string GetSha256Hash(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(data);
                byte[] hash;
                using (var sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(bytes);
                }

                var builder = new StringBuilder();
                foreach (var b in hash)
                {
                    // The "x2" format writes each byte as two lowercase hex digits, so byte 10
                    // becomes "0a".
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception while GetSha256Hash. ErrMsg: {ex.Message}");
            }

            return string.Empty;
        }

    }
}
