/*
 * Defines the request shapes for logging telemetry: a single event with its app and user identity,
 * an extended form that adds a tag plus flags kept out of JSON, and a batch request that shares
 * one identity across a list of per-event entries.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Common.Model
{
    public class LogEventRequest 
    {
        public string AppKey { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string EventName { get; set; }

        public string EData { get; set; }
        public string EventDate { get; set; }

        public string SID { get; set; }

        public string UserLid { get; set; }

        public bool AutoTrimPii { get; set; }
    }

    public class LogEventRequestEx : LogEventRequest
    {
        /// <summary>
        /// PrePost and PrePostSuccess are excluded from JSON, so they travel only in memory;
        /// SqliteTableBroker reads them to set a row's initial sent time and fail count.
        /// </summary>
        [JsonIgnore]
        public bool PrePost { get; set; }

        [JsonIgnore]
        public bool PrePostSuccess { get; set; }

        [JsonIgnore]
        public EventType EventType { get; set; }

        public string Tag { get; set; }
    }

    public class EventData
    {
        public EventType EventType { get; set; }
        public string EventName { get; set; }
        public object EData { get; set; }
        public string EventDate { get; set; }
        public string UserLid { get; set; }
        public bool AutoTrimPii { get; set; }
    }

    public class LogEventByBatchRequest : Serialization<LogEventByBatchRequest>
    {
        public string AppKey { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string SID { get; set; }

        public List<EventData> EventData { get; set; }
    }
}
