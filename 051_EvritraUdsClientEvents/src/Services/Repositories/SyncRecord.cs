/*
 * Carries one sync_history row: when the run happened, its outcome flags, the id of the last event
 * it sent, and its statistics. Includes text and JSON renderings for logging.
 */
using Evritra.Uds.ClientEvents.Utilities;
using System;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public class SyncRecord
    {
        public int InternalId { get; set; }
        public bool AllSuccess { get; set; }
        public bool ShouldRetry { get; set; }
        public DateTime OccuredAt { get; set; }
        public SyncStats Stats { get; set; }
        public int LastSyncedItem { get; set; }

        /// <summary>
        /// Stats must be set here, since its own description is called without a null check.
        /// </summary>
        public string GetSafeDescription()
        {
            return $"TableId: {InternalId}, " +
                $"OccuredAt: {TimeTools.ToString(OccuredAt)}, " +
                $"AllSuccess: {AllSuccess}, " +
                $"ShouldRetry: {ShouldRetry}, " +
                $"LastSyncedItem: {LastSyncedItem}, " +
                $"Stats: {Stats.GetSafeDescription()}, ";
        }

        public string GetSafePrettyJson()
        {
            return JsonTools.Serialize(this, true);
        }

    }
}
