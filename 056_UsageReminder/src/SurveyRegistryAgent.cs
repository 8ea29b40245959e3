/*
 * Stores, for each notification ID, the time a survey notification was sent, under the Survey
 * container, with no legacy location to migrate from.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Globalization;

namespace UsageReminder
{
    public class SurveyRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new string[] { Constants.AddinRegistryRoot, Constants.TalviRio, Constants.Survey };
        }

        protected override string[] GetLegacyPathSections()
        {
            return new string[0];
        }

        /// <summary>
        /// Returns null when no value is stored or when reading or parsing throws; the error is
        /// logged, not rethrown.
        /// </summary>
        public DateTime? GetSendTime(string notificationId)
        {
            try
            {
                string registryValue = this.GetRegistryValue(notificationId);

                if (!string.IsNullOrEmpty(registryValue))
                {
                    // DateTime.Parse uses the invariant culture. This matches the sortable "s"
                    // format that SetSendTime writes.
                    return DateTime.Parse(registryValue, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return null;
        }

        public bool SetSendTime(string notificationId, DateTime sendTime)
        {
            try
            {
                // The "s" pattern writes yyyy-MM-ddTHH:mm:ss with no offset, so the DateTimeKind
                // is not kept and GetSendTime reads the value back as Unspecified.
                return this.SetRegistryValues(notificationId, sendTime.ToString("s", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);

                return false;
            }
        }
    }
}
