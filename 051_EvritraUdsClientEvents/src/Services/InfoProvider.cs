/*
 * Gives callers one entry point to the current policy, the stored policy record, the current
 * context and recent events. Each request goes straight to PolicyAgent, ContextUtility or
 * EventRepository with no caching or change to the result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;

namespace Evritra.Uds.ClientEvents.Services
{
    public class InfoProvider
    {
        private readonly PolicyAgent _policyAgent;
        private readonly EventRepository _eventRepository;

        public InfoProvider(PolicyAgent policyAgent, EventRepository eventRepo)
        {
            _eventRepository = eventRepo ?? throw new ArgumentNullException(nameof(eventRepo));
            _policyAgent = policyAgent ?? throw new ArgumentNullException(nameof(policyAgent));
        }

        public async Task<EventPolicy> GetEventPolicyAsync()
        {
            // Null when PolicyAgent finds no policy in memory, the local database or the cloud.
            return await _policyAgent.GetPolicyAsync();
        }

        public async Task<PolicyRepository.PolicyRecord> GetPolicyRecord()
        {
            // Runs synchronously despite the async signature, and returns null when the stored
            // record is missing or lacks a JWT or ETag.
            return _policyAgent.GetPolicyFromLocalDatabase();
        }

        public Context GetCurrentContext()
        {
            return ContextUtility.GetCurrentContextForSync();
        }

        /// <summary>
        /// Gets the most recent events.
        /// </summary>
        /// <param name="quantity">The amount of events to return.</param>
        /// <returns></returns>
        public IEnumerable<EventRecord> GetMostRecentRecords(int quantity)
        {
            // Values up to and including 100 pass; zero and negative values go to the repository
            // unchecked.
            if (quantity > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(quantity), "Quantity must be less than 100");
            }

            return _eventRepository.GetMostRecentEvents(quantity);
        }
    }
}
