/*
 * Supplies RegistryAgentBase with the path sections for the AlexaRegistryKey subkey of
 * UsageReminder; all other registry behaviour comes from the base class.
 */
namespace UsageReminder
{
    public class AlexaRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder, 
                Constants.AlexaRegistryKey,
            };
        }

        /// <summary>
        /// Ends in the same two sections as GetPathSections, but starts from RegistryRoot and
        /// EvritraCompanionAppPlugin instead of AddinRegistryRoot and TalviRio.
        /// </summary>
        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.AlexaRegistryKey,
            };
        }
    }
}
