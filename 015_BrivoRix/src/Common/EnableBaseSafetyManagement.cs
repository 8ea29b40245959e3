/*
 * Static relay: NotifyEnableUnsafeSettingUpdated raises OnBaseSafetySettingUpdated with the
 * feature whose setting changed, so subscribers can reapply it.
 */
using System;

namespace BrivoRix.Common
{
    public class EnableBaseSafetyManagement
    {
        public static event Action<SmartModesFeature> OnBaseSafetySettingUpdated;

        public static void NotifyEnableUnsafeSettingUpdated(SmartModesFeature feature)
        {
            OnBaseSafetySettingUpdated?.Invoke(feature);
        }
    }
}
