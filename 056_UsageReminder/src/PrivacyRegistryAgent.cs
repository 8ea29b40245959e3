/*
 * Gives RegistryAgentBase the path sections for the Privacy subkey of UsageReminder as an
 * AddinRegistryRoot-based set and a RegistryRoot-based set; everything else is inherited.
 */
namespace UsageReminder
{
    public class PrivacyRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
                Constants.Privacy,
            };
        }

        /// <summary>
        /// Has the same tail as GetPathSections, with RegistryRoot and EvritraCompanionAppPlugin at
        /// the front.
        /// </summary>
        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.Privacy,
            };
        }
    }
}
