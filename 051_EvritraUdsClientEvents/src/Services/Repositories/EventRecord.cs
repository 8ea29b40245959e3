/*
 * Holds one client event with its context and its recording time, and is the unit the event
 * repository writes and reads. The two-argument constructor validates the event and stamps the
 * current UTC time. The parameterless one exists for rows read back from the database.
 */
using Evritra.Uds.ClientEvents.Model;
using System;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public class EventRecord
    {
        public int InternalId { get; set; }
        public DateTime RecordedAt { get; set; }
        public ClientEvent Event { get; set; }
        public Context Context { get; set; }
        public Aggregation Aggregation { get; set; }

        /// <summary>
        /// Used when materializing rows; properties are filled by the caller without validation.
        /// </summary>
        public EventRecord()
        {
        }

        public EventRecord(ClientEvent clientEvent, Context context)
        {
            // Validate is called with throwOnInvalid set to true, so an invalid event aborts
            // construction before any property is set.
            Model.ClientEvent.Validate(clientEvent, true);

            RecordedAt = DateTime.UtcNow;
            Event = clientEvent;
            Context = context;
        }

        /// <summary>
        /// A null record returns false even when throwOnInvalid is true; only the event itself can
        /// cause a throw.
        /// </summary>
        public static bool ValidateEvent(EventRecord record, bool throwOnInvalid)
        {
            if(record == null)
                return false;
            return Evritra.Uds.ClientEvents.Model.ClientEvent.Validate(record.Event, throwOnInvalid);
        }

    }

}
