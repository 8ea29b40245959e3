/*
 * Registry agent for the UsageReminder key itself, with no further subkey, that also reads display
 * counts stored as text values.
 */
using System;

namespace UsageReminder
{
    public class RegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
            };
        }
        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
            };
        }

        /// <summary>
        /// Reads the value named by notificationId and returns 0 when it is null or empty;
        /// otherwise Convert.ToInt32 parses it, so "3" gives 3, text that is not a whole number
        /// throws FormatException, and a number outside int range throws OverflowException.
        /// </summary>
        public int GetDisplayCount(string notificationId)
        {
            int displayCount = 0;
            var registryValue = GetRegistryValue(notificationId);
            if (!string.IsNullOrEmpty(registryValue))
            {
                displayCount = Convert.ToInt32(registryValue);
            }
            return displayCount;
        }
    }
}
