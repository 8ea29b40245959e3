/*
 * Builds telemetry payloads from stored metric records and posts them over HTTP to an endpoint
 * picked by the machine's geography. SendAsGroup assembles one LudpEvent from a list of records:
 * user, app and extension data come from the first record, and each record becomes one Event.
 * SendFullPackagedEvent instead deserializes a record that already holds a complete LudpEvent and
 * fills in any missing device fields. Both paths read machine info from the add-in context,
 * resolve the URI through GetLudpUri, serialize to JSON, then block on the HTTP post inside an
 * ImpersonateHelper scope.
 */
using Common.Model;
using Common.Model.Device;
using Common.Model.Sql;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common.Utils
{
    public class LudpBroker : ILudpBroker
    {
        /// <summary>
        /// The zzz specifier writes the UTC offset as hours and minutes, such as +08:00, so every
        /// formatted timestamp carries its offset.
        /// </summary>
        public const string LudpDateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";

        private readonly IHttpBroker _httpBroker;

        private readonly IAddinContext _addinContext;

        public LudpBroker(IHttpBroker httpBroker, IAddinContext addinContext)
        {
            _httpBroker = httpBroker;
            _addinContext = addinContext;

            // The fields are assigned first and checked afterwards, so either null dependency
            // makes construction throw and no instance exists without both.
            if (_httpBroker == null || _addinContext == null)
            {
                throw new Exception("[LUDPBroker]Invalid Param in LUDPBroker");
            }
        }

        /// <summary>
        /// Returns false for empty input, missing machine info, no endpoint, a serialization error
        /// or a rejected status. Returns true only when the post answered 200 or a status listed in
        /// SkipError.
        /// </summary>
        public bool SendAsGroup(List<MetricDataRecord> metricRecords)
        {
            if (metricRecords == null || metricRecords.Count == 0)
            {
                Logger.Warn("empty data list");
                return false;
            }

            var machineInfo = _addinContext.GetMachineInfo(true);
            if (machineInfo == null)
            {
                Logger.Warn("Failed to obtain machine info");
                return false;
            }

            // The geography string selects the endpoint, and GetLudpUri falls back to the "*"
            // entry when that geography has no entry of its own.
            if (!GetLudpUri(machineInfo.OSInfo.Geo, out var uri))
            {
                return false;
            }

            string payload;
            try
            {
                var ludpEvent = MetricRecordsToLudpEvent(metricRecords, machineInfo);

                payload = ludpEvent.ToJson();
            }
            catch (Exception e)
            {
                Logger.Warn("serialize payload fail:" + e.Message);
                return false;
            }

            using (new ImpersonateHelper())
            {
                Logger.Info($"Start to send metrics: event count: {metricRecords.Count}");
                // Accessing .Result blocks the calling thread until the post finishes, and
                // CancellationToken.None means the request cannot be cancelled from here.
                var status = _httpBroker.MakePostRequestAsync(new Uri(uri), payload, System.Threading.CancellationToken.None).Result;
                Logger.Info($"Send metrics complete:{status}");
                // A status listed in SkipError also reports success. For example, if SkipError
                // holds 400, a 400 response returns true.
                return status == System.Net.HttpStatusCode.OK || (_addinContext.SkipError?.Contains((int)status) ?? false);
            }
        }

        public bool SendFullPackagedEvent(MetricDataRecord metricRecord)
        {
            if (metricRecord == null)
            {
                Logger.Warn("empty data event");
                return false;
            }

            var machineInfo = _addinContext.GetMachineInfo(true);
            if (machineInfo == null)
            {
                Logger.Warn("Failed to obtain machine info");
                return false;
            }

            if (!GetLudpUri(machineInfo.OSInfo.Geo, out var uri))
            {
                return false;
            }

            string payload;
            try
            {
                // EventData must already be the JSON of a whole LudpEvent. Anything else throws
                // and is handled by the catch below.
                var ludpEvent = JsonConvert.DeserializeObject<LudpEvent>(metricRecord.EventData);

                // Fills only the device fields the package left null and stamps the current
                // transmission time.
                SupplyDeviceInfo(ludpEvent, machineInfo);

                // The tag from the record's Extension replaces any tag already in the package, and
                // it becomes null on every event when no ExtensionSetting is found.
                var setting = metricRecord.Extension.To<ExtensionSetting>();

                foreach (var eventData in ludpEvent.Events)
                {
                    eventData.Tag = setting?.Tag;
                }

                payload = ludpEvent.ToJson();
            }
            catch (Exception e)
            {
                // Unlike the serialization failure in SendAsGroup, a bad package returns true, so
                // the caller treats it as a delivered record rather than retrying it.
                Logger.Warn("Invalid full package:" + e.Message);

                //Directly remove invalid package
                return true;
            }

            using (new ImpersonateHelper())
            {
                Logger.Info($"Start to send metrics: event count: 1");
                var status = _httpBroker.MakePostRequestAsync(new Uri(uri), payload, System.Threading.CancellationToken.None).Result;
                Logger.Info($"Send metrics complete:{status}");
                // As in SendAsGroup, a null SkipError counts as "no extra success codes", so only
                // 200 succeeds.
                return status == System.Net.HttpStatusCode.OK || (_addinContext.SkipError?.Contains((int)status) ?? false);
            }
        }

        /// <summary>
        /// If formatting throws, the current local time is formatted instead, so callers always get
        /// a string in LudpDateTimeFormat.
        /// </summary>
        private static string FormatDate(DateTimeOffset date)
        {
            try
            {
                return date.ToString(LudpDateTimeFormat, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Logger.Info("Failed to format datetime info:" + e.Message);
                return DateTimeOffset.Now.ToString(LudpDateTimeFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The implicit DateTime to DateTimeOffset conversion uses the local offset for Local and
        /// Unspecified kinds. It throws when the resulting UTC value is out of range, for example
        /// DateTime.MinValue in a zone ahead of UTC, and the current time is then used instead.
        /// </summary>
        private static string FormatDate(DateTime date)
        {
            DateTimeOffset dateTimeOffset;

            try
            {
                dateTimeOffset = date;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to convert datetime to DateTimeOffSet:" + e.Message);
                dateTimeOffset = DateTimeOffset.Now;
            }


            return FormatDate(dateTimeOffset);
        }

        /// <summary>
        /// SDKVersion is always overwritten, and TransmissionDate is overwritten whenever DInfo
        /// exists. The other device fields are copied from machine info only where the package left
        /// them null. A package with no DInfo gets no device info at all.
        /// </summary>
        private void SupplyDeviceInfo(LudpEvent ludpEvent, MachineInfo machineInfo)
        {
            // The version is read from the assembly that defines the runtime type of this broker.
            ludpEvent.SDKVersion = GetType().Assembly.GetName().Version.ToString();
            if (ludpEvent.DInfo != null)
            {
                //Supply deviceInfo
                ludpEvent.DInfo.OperatingSystem = ludpEvent.DInfo.OperatingSystem ?? machineInfo.OSInfo.Name;
                ludpEvent.DInfo.OSVersion = ludpEvent.DInfo.OSVersion ?? machineInfo.OSInfo.Version;
                ludpEvent.DInfo.Language = ludpEvent.DInfo.Language ?? machineInfo.OSInfo.Locale;
                ludpEvent.DInfo.Geography = ludpEvent.DInfo.Geography ?? machineInfo.OSInfo.Geo;
                ludpEvent.DInfo.Brand = ludpEvent.DInfo.Brand ?? machineInfo.BiosInfo.Brand;
                ludpEvent.DInfo.SubBrand = ludpEvent.DInfo.SubBrand ?? machineInfo.BiosInfo.SubBrand;
                ludpEvent.DInfo.Family = ludpEvent.DInfo.Family ?? machineInfo.BiosInfo.Family;
                ludpEvent.DInfo.MTM = ludpEvent.DInfo.MTM ?? machineInfo.BiosInfo.Mtm;
                ludpEvent.DInfo.DeviceID = ludpEvent.DInfo.DeviceID ?? machineInfo.DeviceId;
                ludpEvent.DInfo.TransmissionDate = FormatDate(DateTimeOffset.Now);
            }
        }

        /// <summary>
        /// Indexes element 0, so it needs a non-empty list, which SendAsGroup checks before
        /// calling.
        /// </summary>
        private LudpEvent MetricRecordsToLudpEvent(List<MetricDataRecord> metricRecords,
            MachineInfo machineInfo)
        {
            var first = metricRecords[0];

            var ludpEvent = new LudpEvent
            {
                SDKVersion = GetType().Assembly.GetName().Version.ToString()
            };

            // When auto-trim of PII is on for the first record, the payload carries an empty
            // UserInfo, so no user ids are sent for the whole batch.
            var needTrim = ExtensionSetting.TakeAutoTrimPiiValue(first.Extension);

            // UserID passes through GetFakeUid rather than being sent raw, and a null EvritraID
            // becomes an empty string.
            ludpEvent.UInfo = needTrim
                ? new UserInfo()
                : new UserInfo
                {
                    UserID = _addinContext.GetFakeUid(first.UserId),
                    EvritraID = first.UserLId ?? string.Empty
                };

            // Only the first record's app fields are read, so every event in the batch is reported
            // under that app, always with the NonPreload channel.
            ludpEvent.AInfo = new AppInfo
            {
                AppID = first.AppKey,
                AppVersion = first.AppVersion,
                AppName = first.AppName,
                Channel = DeliveryChannel.NonPreload
            };

            // Device fields come straight from machine info, with the transmission date taken at
            // build time.
            ludpEvent.DInfo = new DeviceInfo
            {
                OperatingSystem = machineInfo.OSInfo.Name,
                OSVersion = machineInfo.OSInfo.Version,
                Language = machineInfo.OSInfo.Locale,
                Geography = machineInfo.OSInfo.Geo,
                Brand = machineInfo.BiosInfo.Brand,
                SubBrand = machineInfo.BiosInfo.SubBrand,
                Family = machineInfo.BiosInfo.Family,
                MTM = machineInfo.BiosInfo.Mtm,
                DeviceID = machineInfo.DeviceId,
                TransmissionDate = FormatDate(DateTimeOffset.Now)
            };

            var eventList = new List<Event>();
            //Convert Event Data Records

            metricRecords.ForEach(item =>
           {
               // With AssumeUniversal, a time with no zone is read as UTC and returned as local
               // time. For example, 10:00 becomes 12:00+02:00 in a UTC+2 zone. An unparseable date
               // becomes the local time of sending.
               if (!DateTime.TryParse(item.EventDate, CultureInfo.InvariantCulture,
                   DateTimeStyles.AssumeUniversal, out var eventDate))
               {
                   eventDate = DateTime.Now;
               }

               object outputData;
               // Null or empty data is passed through unchanged and not parsed.
               if (string.IsNullOrEmpty(item.EventData))
               {
                   outputData = item.EventData;
               }
               else
               {
                   try
                   {
                       // Valid JSON becomes a JToken, so it is embedded as structured JSON instead
                       // of a quoted string. Plain text fails to parse and stays a string.
                       outputData = JsonConvert.DeserializeObject(item.EventData);
                   }
                   catch 
                   {
                       outputData = item.EventData;
                   }
               }

               var setting = item.Extension.To<ExtensionSetting>();
               // Each record counts as a single event, so Count and Priority are fixed at "1".
               eventList.Add(new Event
               {
                   EventName = item.EventName,
                   Tag = setting?.Tag,
                   Count = "1",
                   Priority = "1",
                   OccuranceDate = FormatDate(eventDate),
                   Data = outputData
               });
           });

            ludpEvent.Events = eventList;

            return ludpEvent;
        }

        /// <summary>
        /// An exact geography key wins over the "*" wildcard. With neither present it logs, sets
        /// uri to null and returns false.
        /// </summary>
        private bool GetLudpUri(string geo, out string uri)
        {
            var map = (_addinContext.LudpGeoMap);
            if (map.ContainsKey(geo))
            {
                uri = map[geo];
            }
            else if (map.ContainsKey("*"))
            {
                uri = map["*"];
            }
            else
            {
                Logger.Warn("[LUDPBroker]url is unavailable");
                uri = null;
                return false;
            }

            return true;
        }
    }
}
