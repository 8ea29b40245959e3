/*
 * Gives RegistryAgentBase the path sections for the GarneVel subkey of UsageReminder, one set from
 * AddinRegistryRoot and TalviRio and one from RegistryRoot and EvritraCompanionAppPlugin.
 */
namespace UsageReminder
{
    public class EvritraIDLoginRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder, 
                Constants.GarneVel 
            };
        }

        /// <summary>
        /// Differs from GetPathSections only in its first two sections.
        /// </summary>
        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.GarneVel 
            };
        }
    }
}
