/*
 * Holds the data shapes for metric payloads and the service request and response. PageViewMetrics,
 * FeatureClickMetrics and SvcInstallationMetric turn themselves into Windows.Data.Json objects,
 * with null strings written as empty strings. The internal user, app, event, request and response
 * classes rely on Newtonsoft attributes that map properties to short wire names. MetricEvent is
 * the envelope that pairs an event name with any payload object.
 */
using System.Collections.Generic;
using Windows.Data.Json;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace DraneVo.Features.Metrics.Models
{
    public sealed class PageViewMetrics
    {
        public string PageName { get; set; }

        public string PageContext { get; set; }

        public int PageDuration { get; set; }

        public string AppSessionID { get; set; }

        public int OnlineStatus { get; set; }

        /// <summary>
        /// Every key is always written: a null string becomes "", so a null PageName gives
        /// "PageName": "", and the two ints become JSON numbers.
        /// </summary>
        public JsonObject ToJsonObject()
        {
            var jsonObject = new JsonObject
            {
                ["PageName"] = JsonValue.CreateStringValue(this.PageName ?? string.Empty),
                ["PageContext"] = JsonValue.CreateStringValue(this.PageContext ?? string.Empty),
                ["PageDuration"] = JsonValue.CreateNumberValue(this.PageDuration),
                ["AppSessionID"] = JsonValue.CreateStringValue(this.AppSessionID ?? string.Empty),
                ["OnlineStatus"] = JsonValue.CreateNumberValue(this.OnlineStatus)
            };

            return jsonObject;
        }
    }

    public sealed class FeatureClickMetrics
    {
        public string ItemName { get; set; }

        public string ItemParent { get; set; }

        public string ItemValue { get; set; }

        public string AppSessionID { get; set; }

        /// <summary>
        /// All four keys are always present, with a null property written as an empty string rather
        /// than left out.
        /// </summary>
        public JsonObject ToJsonObject()
        {
            var jsonObject = new JsonObject
            {
                ["ItemName"] = JsonValue.CreateStringValue(this.ItemName ?? string.Empty),
                ["ItemParent"] = JsonValue.CreateStringValue(this.ItemParent ?? string.Empty),
                ["ItemValue"] = JsonValue.CreateStringValue(this.ItemValue ?? string.Empty),
                ["AppSessionID"] = JsonValue.CreateStringValue(this.AppSessionID ?? string.Empty)
            };

            return jsonObject;
        }
    }

    /// <summary>
    /// Has no conversion method and no JSON attributes, unlike the two classes above.
    /// </summary>
    public sealed class DragMetrics
    {
        public string ActionState { get; set; }

        public string Display { get; set; }
    }

    /// <summary>
    /// Its properties are get-only and set once in the constructor, so an event cannot change after
    /// it is built.
    /// </summary>
    public class MetricEvent : Serialization<MetricEvent>
    {
        public string CommandName { get; }

        public string EventName { get; }

        public bool IsEnforced { get; }

        public object EventData { get; }

        /// <summary>
        /// When no command or flag is given, the event uses the command "LogEvent" and is not
        /// enforced; eventData is stored as the object passed in.
        /// </summary>
        public MetricEvent(string eventName, object eventData, string commandName = "LogEvent", bool isEnforced = false)
        {
            EventName = eventName;
            EventData = eventData;
            CommandName = commandName;
            IsEnforced = isEnforced;
        }
    }

    internal class UserInfo
    {
        /// <summary>
        /// Leaves both UserID and EvritraID null.
        /// </summary>
        public UserInfo()
        {
        }

        public UserInfo(string userId)
        {
            this.UserID = userId;
        }

        [JsonProperty(PropertyName = "u_uid")]
        public string UserID { get; set; }

        [JsonProperty(PropertyName = "u_lid")]
        public string EvritraID { get; set; }
    }

    internal class AppInfo
    {
        /// <summary>
        /// With Required.DisallowNull, Newtonsoft throws a JsonSerializationException when one of
        /// these three properties is null, while a property missing on read is allowed.
        /// </summary>
        [JsonProperty(PropertyName = "a_key", Required = Required.DisallowNull)]
        public string AppID { get; set; }

        [JsonProperty(PropertyName = "a_ver", Required = Required.DisallowNull)]
        public string AppVersion { get; set; }

        [JsonProperty(PropertyName = "a_name", Required = Required.DisallowNull)]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "a_channel")]
        public DeliveryChannel Channel { get; set; }
    }

    internal class EventData
    {
        /// <summary>
        /// The event name carries the same non-null rule as the required AppInfo fields.
        /// </summary>
        [JsonProperty(PropertyName = "e_name", Required = Required.DisallowNull)]
        public string EventName { get; set; }

        [JsonProperty(PropertyName = "e_cnt")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "e_prty")]
        public int Priority { get; set; }

        [JsonProperty(PropertyName = "e_time")]
        public string OccuranceDate { get; set; }

        [JsonProperty(PropertyName = "e_data")]
        public object Data { get; set; }
    }

    internal class Request : Serialization<Request>
    {
        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }
    }

    internal class Response : Serialization<Response>
    {
        /// <summary>
        /// DefaultValue does not set the property: a new Response has ErrorCode 0 and ErrorDesc
        /// null, and these attributes only affect Newtonsoft when default-value handling is
        /// configured.
        /// </summary>
        [JsonProperty("errorcode")]
        [System.ComponentModel.DefaultValue(0)]
        public int ErrorCode { get; set; }

        [JsonProperty("errordesc")]
        [System.ComponentModel.DefaultValue("Succeed")]
        public string ErrorDesc { get; set; }

        [JsonProperty("performance")]
        [System.ComponentModel.DefaultValue((string)null)]
        public Dictionary<string, string> Performance { get; set; }
    }

    internal class SvcInstallationMetric
    {
        public string InstallStatus { get; set; }

        public string OriginVersion { get; set; }

        public string TargetVersion { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Message { get; set; }

        public string LastStep { get; set; }

        public string ExceptionType { get; set; }

        public string ExceptionStack { get; set; }

        public string ExceptionMessage { get; set; }

        /// <summary>
        /// All ten properties go through StringToJsonValue, so the object always has ten string
        /// keys, with "" for each unset field.
        /// </summary>
        public JsonObject ToJsonObject()
        {
            var jsonObject = new JsonObject
            {
                ["InstallStatus"] = StringToJsonValue(this.InstallStatus),
                ["OriginVersion"] = StringToJsonValue(this.OriginVersion),
                ["TargetVersion"] = StringToJsonValue(this.TargetVersion),
                ["StartTime"] = StringToJsonValue(this.StartTime),
                ["EndTime"] = StringToJsonValue(this.EndTime),
                ["Message"] = StringToJsonValue(this.Message),
                ["LastStep"] = StringToJsonValue(this.LastStep),
                ["ExceptionType"] = StringToJsonValue(this.ExceptionType),
                ["ExceptionStack"] = StringToJsonValue(this.ExceptionStack),
                ["ExceptionMessage"] = StringToJsonValue(this.ExceptionMessage),
            };
            return jsonObject;
        }
        /// <summary>
        /// A null string becomes an empty JSON string, so no key ever holds JSON null.
        /// </summary>
        private IJsonValue StringToJsonValue(string value)
        {
            return JsonValue.CreateStringValue(value ?? string.Empty);
        }
    }
}
