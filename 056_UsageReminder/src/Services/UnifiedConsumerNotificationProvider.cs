/*
 * Holds constant identifier and launch-URI pairs for the recommended notifications, grouped in
 * nested static classes. Every Protocol except the EvritraID one uses the evritra-companion scheme
 * with a FeatureId, a RecommendedNotifications referrer and a messageId equal to its paired Id.
 */
namespace UsageReminder.Services
{
    internal static class EvritraIDNotification
    {
        /// <summary>
        /// Pairs with Protocol below; unlike the other groups, these constants sit directly on the
        /// outer class with no inner class.
        /// </summary>
        public const string Id = "EvritraID";

        /// <summary>
        /// Uses its own evritra-id scheme, not evritra-companion, so it launches a different
        /// handler.
        /// </summary>
        public const string Protocol = @"evritra-id://from_oobe_plugin/credentials_toast";
    }


    internal static class WarrantyNotification
    {
        internal static class Warranty
        {
            public const string Id = "Warranty";

            /// <summary>
            /// The messageId query value repeats Id, so a change to one should be matched in the
            /// other.
            /// </summary>
            public const string Protocol = @"evritra-companion:PARAM?FeatureId=A191BF9F-60BE-4843-B4BA-441DD0AEB12E&referrer=RecommendedNotifications&messageId=Warranty";
        }
    }

    internal static class EvritraSweepstakesNotifications
    {
        internal static class EvritraSweepstakesEndOfMonth
        {
            public const string Id = "EvritraSweepstakesEndOfMonth";

            public const string Protocol = @"evritra-companion:PARAM?FeatureId=8A6263C0-490C-4AE6-9456-8BBD81379787&referrer=RecommendedNotifications&messageId=EvritraSweepstakesEndOfMonth";
        }

        internal static class EvritraSweepstakesStartOfMonth
        {
            public const string Id = "EvritraSweepstakesStartOfMonth";

            /// <summary>
            /// Shares its FeatureId with the end-of-month entry, so only the messageId tells the
            /// two apart.
            /// </summary>
            public const string Protocol = @"evritra-companion:PARAM?FeatureId=8A6263C0-490C-4AE6-9456-8BBD81379787&referrer=RecommendedNotifications&messageId=EvritraSweepstakesStartOfMonth";
        }
    }

    internal static class DeviceRefreshNotification
    {
        internal static class DeviceRefresh
        { 
            public const string Id = "DeviceRefresh";

            /// <summary>
            /// Same layout as the other companion URIs, with messageId matching the DeviceRefresh
            /// Id.
            /// </summary>
            public const string Protocol = @"evritra-companion:PARAM?FeatureId=349B8C6E-6AE4-4FF3-B8A0-25D398E75AAE&referrer=RecommendedNotifications&messageId=DeviceRefresh";
        }
    }
}
