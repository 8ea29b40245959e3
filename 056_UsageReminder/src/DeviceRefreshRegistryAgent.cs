/*
 * Points RegistryAgentBase at the DeviceRefresh subkey of UsageReminder through an
 * AddinRegistryRoot-based set and a RegistryRoot-based set; everything else is inherited.
 */
namespace UsageReminder
{
    public class DeviceRefreshRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
                Constants.DeviceRefresh,
            };
        }

        /// <summary>
        /// Ends in the same subkey name as GetPathSections, so both sets name the DeviceRefresh
        /// key.
        /// </summary>
        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.DeviceRefresh,
            };
        }
    }
}
