using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Microsoft.Extensions.Logging;

namespace Evritra.Uds.ClientEvents.Services
{
    /// <summary>
    /// Logs client events to repository storage, optionally using a provided context that is merged with the default context
    /// </summary>
    public class EventLogger
    {
        /// <summary>
        /// Creates a new EventLogger
        /// </summary>
        /// <param name="repository">Repository to store event records</param>
        /// <param name="debugLogger">Logger used for debugging log messages</param>
        /// <param name="defaultContext">Default context to logged with each event record</param>
        /// <exception cref="ArgumentNullException"></exception>
        public EventLogger(EventRepository repository, ILogger debugLogger, Context defaultContext)
        {
            // A null default context is allowed; then the caller's context, possibly null, is used
            // as is.
            _defaultContext = defaultContext;
            _debugLogger = debugLogger ?? throw new ArgumentNullException(nameof(debugLogger));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Creates a new EventLogger
        /// </summary>
        /// <param name="repository">Repository to store event records</param>
        /// <param name="debugLogger">Logger used for debugging log messages</param>
        public EventLogger(EventRepository repository, ILogger debugLogger)
            : this(repository, debugLogger, null)
        {
        }

        /// <summary>
        /// Logs a single event record, with an optional context
        /// </summary>
        /// <param name="item">Client event to log in repository</param>
        /// <param name="context">Context to merge with default base context</param>
        public void Log(ClientEvent item, Context context)
        {
            _debugLogger.LogDebug("Logging 1 item...");
            // Validation runs before merging, so an invalid event never reaches the repository.
            ClientEvent.Validate(item);

            // Merge the provided context with the default context
            var finalContext = ContextMerger.Merge(_defaultContext, context);

            var eventRecord = new EventRecord(item, finalContext);
            _repository.AddEvent(eventRecord);
            _debugLogger.LogDebug("Completed logging 1 item");
        }

        /// <summary>
        /// Logs a single event record
        /// </summary>
        /// <param name="item">Client event to log in repository</param>
        public void Log(ClientEvent item)
        {
            Log(item, null);
        }

        /// <summary>
        /// Logs a single event record with an action and name and no other data
        /// </summary>
        /// <param name="action">Identifying action for the event - e.g. button, page, API name, etc.</param>
        /// <param name="name">Identifying name for the event - e.g. button name, page name, etc.</param>
        public void Log(string action, string name)
        {
            Log(new ClientEvent(action, name));
        }

        /// <summary>
        /// Logs a collection of event records, with an optional context
        /// </summary>
        /// <param name="items">Events to log</param>
        /// <param name="context">Base context to merge into each logged event record</param>
        public void Log(IEnumerable<ClientEvent> items, Context context)
        {
            ClientEvent.Validate(items);

            // Count enumerates the sequence, and it runs again below, so a one-shot sequence may
            // give different totals.
            _debugLogger.LogTrace($"Logging {items.Count()} items...");

            // Merge the provided context with the default context
            var mergedContext = ContextMerger.Merge(_defaultContext, context);

            // The merge is done once and the same context instance is shared by every record in
            // this call.
            var records = items.Select(item => new EventRecord(item, mergedContext));
            _repository.AddEvents(records);

            _debugLogger.LogTrace($"Completed logging {items.Count()} items.");
        }

        /// <summary>
        /// Logs a collection of event records
        /// </summary>
        /// <param name="items">Events to log</param>
        public void Log(IEnumerable<ClientEvent> items)
        {
            Log(items, null);
        }

        private readonly EventRepository _repository;
        private readonly ILogger _debugLogger;

        // Context used for all event records
        private readonly Context _defaultContext;
    }
}
