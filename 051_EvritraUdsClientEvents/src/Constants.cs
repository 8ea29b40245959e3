using System;

namespace Evritra.Uds.ClientEvents
{
    /// <summary>
    /// Constants for SDK.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Public key for Prod.
        /// </summary>
        public const string SdkSericesPublicKeyProd = "MHYwEAYHKoZIzj0CAQYFK4EEACIDYgAE8WEjEQfIvB5UDkC55oeCTgpczHHW7dRVgO84pXiri4cOVJ/efIcKX0joXS5/9h8OJvnXBAOK5mgrXtGEAoFMOCJHR9VjPPcBvhPcC8+7LUhtRxu7/A37MynK2y2Y5Uj/";

        /// <summary>
        /// Max to process in one pass.
        /// Used to limit memory at a time.
        /// </summary>
        public static readonly int ProcessEventsBatchSize = 500;

        /// <summary>
        /// Number of events per bundle count.
        /// </summary>
        public static readonly int CloudSyncMaxBundleSize = 200;

        /// <summary>
        /// Maximum number of UDS SyncApi pages to process. Mainly for
        /// recursion control to prevent possible endless recursion loop issues.
        /// </summary>
        public static readonly int MaximumNumberOfPagesToProcess = 10;

        /// <summary>
        /// Maximum database size in MB.
        /// </summary>
        public static readonly int MaxDatabaseSizeInMB = 10;

        /// <summary>
        /// Maximum event size in bytes.
        /// </summary>
        public static readonly int MaxEventDataSizeInBytes = 51200; // 50KB

        /// <summary>
        /// Max characters per property.
        /// </summary>
        public static readonly int MaxEventPropertyCharLength = 255;

        /// <summary>
        /// Maximum number of events to log a time.
        /// </summary>
        public static readonly int MaxEventsToLogAtOneTime = 500;

        /// <summary>
        /// Maximum size of the post of the data in bytes allowed by the Uds Sync Api.
        /// </summary>
        public static readonly int MaxUdsPostSizeInBytes = 5242880; // 5MB

        /// <summary>
        /// URI for the policy.
        /// </summary>
        public static readonly Uri GetPolicyUri = new Uri("https://sdk-services.uds.evritra.com/product-config/global/products/client-events/policy-v1.jwt");

        /// <summary>
        /// Name of the UDS SyncAgent config that we use to sync.
        /// </summary>
        public static string NameOfUdsSyncAgent = "UDS";

        /// <summary>
        /// Length of time to consider the policy valid in memory.
        /// </summary>
        public static readonly TimeSpan InMemoryPolicyCacheDuration = TimeSpan.FromHours(24);

        /// <summary>
        /// Amount of time to keep events that have been synced already.
        /// </summary>
        public static readonly TimeSpan PostSyncEventRetentionPeriod = TimeSpan.FromDays(7);

        /// <summary>
        /// Length of time to keep information about a successful sync attempt.
        /// </summary>
        public static readonly TimeSpan PostSyncSyncRecordRetentionPeriod = TimeSpan.FromDays(28);
    }
}
