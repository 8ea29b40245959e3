/*
 * Accepts telemetry events as JSON payloads, checks them against the app allow-lists and the
 * per-user metrics policy, and queues accepted events into SQLite tables chosen by event type.
 * Single events go through HandleMetricRequest: it waits for the opt-in signal, then runs
 * PreCheck, parsing and ValidateRequest, pre-posts immediate events, and stores the event with
 * PostToDb. The batch handler validates each item the same way and writes up to three lists
 * through SaveToDb. If the device filter enables it at construction, each single event is also
 * copied to a UDS event client on a worker thread, and SyncWithUds pushes those copies to the
 * cloud. Failures on the UDS path are reported by LogException as an event in the normal table
 * whose stack trace is encrypted.
 */
using Common.ContractHandlers;
using Common.MetricsUploader;
using Common.Model;
using Common.Model.Sql;
using Common.Utils;
using Evritra.Uds.ClientEvents;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Endpoints;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.CryptographyUtil;
using Evritra.VantageService.Utilities.ExceptionUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Common.ContractHandlers
{
    public class TelemetryResponder : IAddinContractHandler
    {
        // The RSA public key used to encrypt the exception environment
        private const string StackTracePublicKey = "<RSAKeyValue>\r\n  <Exponent>AQAB</Exponent>\r\n  <Modulus>sF2mGWvEgu4eTDi0Aj8XdJceJnSuKN2XiU7qwx2Pvq2nzCi4leNFKqJWv4l5KVjKSPvbBjFA4BgdOpzSRmPdvQAGuDL5uLw53vKpBo7rLs82ObFcb5F+LZZ3ZIaDsjDFcE7med+Hdd/a7yJ0STrpEMxEeFmnZs81hF5meTFHlV0bZmcMb7SCHONZT7VqACR4AerIt+iWnTkksWz43odBcvU1lUfsAzWrHQJLH5MhBka2YSvy9QGb/SilgZZDFxLgYaHvEyk4oQ3pGKDCYiRKEjVby19C6TSBNyGequK5n32PZuMyvfggTwC0QKmmqgy6sCr0WHhWiUy+HrcJF6pRchIcAmpMmsWc4SzB6h2NvvErTUNX00Ej+AvJYYD8wMp074+pJ/BszQ6E7LtVtLDCW8lHXL2dLSgLgYpwZ1CIb3vjeVSq/HuU2Q4SoKjEyBQ4zZo8mA1k5E9KzfXgYZk7wKkkgGiizvNQIGuz1lNsKPAyEezqbLCZBOufnVE1AeqV</Modulus>\r\n</RSAKeyValue>";

        /// <summary>
        /// Milliseconds a handler waits for a queued write to be signalled; a timeout only changes
        /// what is logged and never changes the response.
        /// </summary>
        private const int PersistentTimeout = 10000;
        private readonly IAddinContext _addinContext;
        private readonly ISqliteDbBroker _sqliteBroker;
        private readonly ILudpBroker _ludpBroker;
        /// <summary>
        /// Used here only to start a transmission on demand.
        /// </summary>
        private readonly IAddinMetricsUploader _metricsUploader;

        /// <summary>
        /// Built only by InitUdsTelemetryClient; stays null when the device filter declines or
        /// building fails.
        /// </summary>
        private EventClient _udsClient;
        /// <summary>
        /// Gate for every UDS call; it is set during construction and is true only after the client
        /// has been built.
        /// </summary>
        private bool _udsMetricsEnabled = false;

        /// <summary>
        /// Dependencies are stored before the null check, and UDS setup runs last, so constructing
        /// the responder makes a synchronous RPC call to the device filter.
        /// </summary>
        public TelemetryResponder(IAddinContext addinContext, ISqliteDbBroker sqliteBroker, ILudpBroker ludpBroker, IAddinMetricsUploader metricsUploader)
        {
            _addinContext = addinContext;
            _sqliteBroker = sqliteBroker;
            _ludpBroker = ludpBroker;
            _metricsUploader = metricsUploader;

            if (_addinContext == null || _sqliteBroker == null || _ludpBroker == null || _metricsUploader == null)
            {
                throw new Exception("Invalid dependencies for TelemetryResponder");
            }

            this.InitUdsTelemetryClient();
        }

        /// <summary>
        /// The five single-event commands differ only in the EventType they pass, which overrides
        /// any type in the payload; reportProgress is not used.
        /// </summary>
        public Response HandleLogEventCmd(string payload, Action<Response> reportProgress)
        {
            return HandleMetricRequest(payload, EventType.NormalEvent);
        }

        public Response HandleLogImmediateEventCmd(string payload, Action<Response> reportProgress)
        {
            return HandleMetricRequest(payload, EventType.ImmediateEvent);
        }

        public Response HandleLogEnforcedEventCmd(string payload, Action<Response> reportProgress)
        {
            return HandleMetricRequest(payload, EventType.EnforcedEvent);
        }

        public Response HandleLogEnforcedAutoTrimPiiEventCmd(string payload, Action<Response> reportProgress)
        {
            return HandleMetricRequest(payload, EventType.EnforcedAutoTrimPiiEvent);
        }

        public Response HandleLogEnforcedFullPackageEventCmd(string payload, Action<Response> reportProgress)
        {
            return HandleMetricRequest(payload, EventType.FullPackageEvent);
        }

        /// <summary>
        /// Batch variant: one payload holds shared app identity plus per-item events of any type,
        /// and each item is routed to the table for its type.
        /// </summary>
        public Response HandleLogCompoundEventCmd(string payload, Action<Response> reportProgress)
        {
            // Blocks with no timeout until the shared opt-in signal is set; the single-event path
            // waits on the same signal.
            MetricsPreferenceResponder.SettingOptinDoneSignal.WaitOne();

            // parse payload to LogEventByBatchRequest object
            var request = ParseRequest<LogEventByBatchRequest>(payload);
            // A payload that fails to parse yields InvalidJson; a parsed batch with no SID is
            // attributed to the logged-on user, and that SID selects the policy for every item.
            if (request == null)
            {
                return new Response()
                {
                    ErrorCode = (int)ErrorCode.InvalidJson,
                    ErrorDesc = ErrorDescription.ToDescription(ErrorCode.InvalidJson),
                };
            }
            else if (string.IsNullOrEmpty(request.SID))
            {
                request.SID = Helper.GetLogonUserId();
            }
            var normalList = new List<LogEventRequestEx>();
            var enforcedList = new List<LogEventRequestEx>();
            var fullPackageList = new List<LogEventRequestEx>();
            var policy = _addinContext.GetMetricsPolicy(request.SID);

            foreach (var item in request.EventData)
            {
                // Non-string EData is re-serialized to JSON text, so the object {"a":1} becomes
                // the string {"a":1}, while a string or null passes through unchanged.
                var eData = (item.EData is string || item.EData == null)
                    ? item.EData as string
                    : JsonConvert.SerializeObject(item.EData);
                // Each item inherits app key, name, version and SID from the batch; AutoTrimPii
                // survives only when the policy toggle is disabled, the same rule ValidateRequest
                // applies again.
                var eventRequest = new LogEventRequestEx
                {
                    AppKey = request.AppKey,
                    AppName = request.AppName,
                    AppVersion = request.AppVersion,
                    SID = request.SID,
                    EventName = item.EventName,
                    EData = eData,
                    EventDate = NormalizeEventTime(item.EventDate),
                    UserLid = item.UserLid,
                    AutoTrimPii = item.AutoTrimPii && policy.IsToggleDisabled(),
                    EventType = item.EventType,
                };
                // An invalid item is skipped with a trace log instead of failing the batch, so the
                // reply is Success even when every item is rejected.
                var errorCode = ValidateRequest(eventRequest, policy);
                if (errorCode != ErrorCode.Success)
                {
                    LogUtil.Logger.Trace($"Skip metric request since {ErrorDescription.ToDescription(errorCode)}: \n {eData}");
                    continue;
                }
                // The tag is added only after validation passes.
                eventRequest.Tag = Helper.CreateEventTag(this);
                // Routing matches ConvertToTableType, except that an EventType outside the five
                // named values is dropped here instead of going to the normal table.
                switch (item.EventType)
                {
                    case EventType.NormalEvent:
                    case EventType.ImmediateEvent:
                        normalList.Add(eventRequest);
                        break;
                    case EventType.EnforcedEvent:
                    case EventType.EnforcedAutoTrimPiiEvent:
                        enforcedList.Add(eventRequest);
                        break;
                    case EventType.FullPackageEvent:
                        fullPackageList.Add(eventRequest);
                        break;
                }
            }
            // Only one handle is kept, because each later non-null result replaces the earlier
            // one: with both normal and enforced lists queued, only the enforced write is awaited.
            // A null handle, from a list of three or more written at once or from a missing table,
            // skips the wait and logs null.
            ManualResetEvent eventSaveHandle = null;
            if (normalList.Count > 0)
            {
                eventSaveHandle = SaveToDb(normalList, TableType.NormalEventTable);
            }
            if (enforcedList.Count > 0)
            {
                eventSaveHandle = SaveToDb(enforcedList, TableType.EnforcedEventTable) ?? eventSaveHandle;
            }
            if (fullPackageList.Count > 0)
            {
                eventSaveHandle = SaveToDb(fullPackageList, TableType.EnforcedFullPackageEventTable) ?? eventSaveHandle;
            }
            bool? isPersisted = eventSaveHandle?.WaitOne(PersistentTimeout);
            LogUtil.Logger.Info($"Storage task done in batch ? - {isPersisted}");
            // Once the payload has parsed, the batch reply is Success regardless of skipped items
            // or storage results.
            return new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = ErrorDescription.ToDescription(ErrorCode.Success),
            };
        }

        public Response HandleActiveUploadingCmd()
        {
            // Reports success as soon as the uploader is told to transmit; the outcome of the
            // upload itself is not reflected.
            _metricsUploader.TriggerTransmit();
            return new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Sent upload command",
            };
        }

        public Response HandleGetMetricsSettingsCmd(string payload, Action<Response> reportProgress)
        {
            // The payload is ignored, and a new broker answers each request.
            var broker = new MetricsSettingsBroker();
            return broker.GetMetricsSettings();
        }

        /// <summary>
        /// Sync events with UDS server.
        /// </summary>
        /// <remarks>This is an asynchronous operation to avoid blocking the main thread.</remarks>
        public async void SyncWithUds()
        {
            try
            {
                // Returns at once when the client was never enabled, so _udsClient is not used
                // while it is null.
                if (!_udsMetricsEnabled)
                {
                    return;
                }
                // Pushes locally stored UDS events to the cloud, then writes each synced record to
                // the trace log.
                var syncResult = await _udsClient.Sync.SyncWithCloudAsync();
                LogUtil.Logger.Trace()?.Invoke($"【UDSTelemetry】Sync result: {syncResult.GetSafeDescription()}");
                foreach (var syncRecord in syncResult.Records)
                {
                    LogUtil.Logger.Trace()?.Invoke($"【UDSTelemetry】Sent to Uds in Batch: {syncRecord.GetSafePrettyJson()}");
                }
            }
            catch (Exception ex)
            {
                // As an async void method it gives the caller no task to observe, so every
                // exception has to be caught here.
                LogException(ex);
                LogUtil.Logger.Error($"【UDSTelemetry】Encounter error when syncing with UDS: {ex.Message}");
            }
        }

        /// <summary>
        /// Init Uds telemetry client.
        /// </summary>
        private void InitUdsTelemetryClient()
        {
            try
            {
                // The device filter decides once per instance; on false the client is never built.
                this._udsMetricsEnabled = ShouldSendToUds();

                if (!this._udsMetricsEnabled)
                {
                    return;
                }
                // Stay disabled until the client has been built
                _udsMetricsEnabled = false;
                // Initialize UDS client
                // Under VantageConfigUtil.AddinConfigRoot, create a folder named "GenericTelemetryAddin" to store UDS database
                var path = System.IO.Path.Combine(VantageConfigUtil.AddinConfigRoot, "GenericTelemetryAddin");
                // The storage folder is created with admin-only access when it is absent; an
                // existing folder is used as it is.
                if (!Directory.Exists(path))
                {
                    Evritra.VantageService.Utilities.FileSystemUtil.SystemSecureFolder.CreateFolderWithAdminAccessOnly(path);
                }
                // The product version reported is this assembly's version, and events are kept in
                // the uds_telemetry_db store under that folder.
                _udsClient = new EventClient.Builder()
                        .ForProduct("vantage-windows", this.GetType().Assembly.GetName().Version.ToString())
                        .UsingStorage(path, "uds_telemetry_db")
                        .Build();

                this._udsMetricsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any failure leaves the flag false, which turns every other UDS method into a
                // no-op.
                LogException(ex);
                LogUtil.Logger.Error($"【UDSTelemetry】Encounter error when creating TelemetryResponder: {ex.Message}");
            }
        }

        /// <summary>
        /// Log the request data with Uds SDK.
        /// </summary>
        /// <param name="request"></param>
        private void LogDataWithUdsSdk(LogEventRequestEx request)
        {
            try
            {
                // Runs inside a thread-pool task started by HandleMetricRequestImpl, so the catch
                // below keeps errors from escaping that task unobserved.
                if (!_udsMetricsEnabled)
                {
                    return;
                }

                // A conversion failure is already logged inside CastToUdsEvent and only skips
                // logging here.
                if (CastToUdsEvent(request, out var ev, out var context))
                {
                    _udsClient?.EventLogger.Log(ev, context);
                    LogUtil.Logger.Trace()?.Invoke($"【UDSTelemetry】logged with UdsSDK {ev.ToJson()}");
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogUtil.Logger.Error($"【UDSTelemetry】Encounter error when sending data to UDS: {ex.Message}");
            }
        }

        /// <summary>
        /// Cast the request data to Uds event.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ev"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool CastToUdsEvent(LogEventRequestEx request, out ClientEvent ev, out Context context)
        {
            ev = null;
            context = null;

            try
            {
                // The context records the requesting app's name and version as the component.
                context = new Context() { Product = new ProductContext() { ComponentId = request.AppName, ComponentVersion = request.AppVersion } };

                // EData is null unless it is a non-empty JSON object, in which case every lookup
                // below falls back.
                var eData = ParseEData(request.EData);
                string eventName = request.EventName;

                // Example: PageView with EData {"PageName":"Home"} becomes a PageView event named
                // Home. FeatureClick becomes a click event using ItemName and ItemParent. Any
                // other event uses TaskName. A missing name field falls back to the original event
                // name.
                switch (eventName)
                {
                    case "PageView":
                        ev = new ClientEvent("PageView", eData?["PageName"]?.ToString() ?? eventName);
                        break;
                    case "FeatureClick":
                        ev = new ClientEvent("click", eData?["ItemName"]?.ToString() ?? eventName, eData?["ItemParent"]?.ToString());
                        break;
                    default:
                        ev = new ClientEvent(eventName, eData?["TaskName"]?.ToString() ?? eventName);
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogUtil.Logger.Error($"【UDSTelemetry】 error when converting event to UDS event: {ex.Message}");
            }
            // Reached only after an exception, when context may already be set, so callers must
            // check the return value rather than the out values.
            return false;
        }

        /// <summary>
        /// Parse the EData string to JObject.
        /// If the EData is not a valid JSON object, return null.
        /// </summary>
        private JToken ParseEData(string eData)
        {
            try
            {
                // Null or empty EData and parse errors yield null; a parse error is logged but not
                // passed to LogException.
                if (string.IsNullOrEmpty(eData))
                {
                    return null;
                }

                var parsed = JToken.Parse(eData);
                // Arrays, scalars and the empty object {} are rejected, because only an object
                // with at least one property is returned.
                if (parsed.HasValues && parsed.Type == JTokenType.Object)
                {
                    return parsed;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"【UDSTelemetry】Encounter error when parsing EData: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Check with device filter and decide if the request should be sent to UDS.
        /// </summary>
        /// <returns></returns>
        private bool ShouldSendToUds()
        {
            try
            {
                // Asks the device filter over RPC to evaluate the EnableUdsSdk variable; the reply
                // payload is JSON whose result field decides.
                var request = new Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = @"{""var"":""HypothesisGroups.EnableUdsSdk""}"
                };
                var client = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var response = client.MakeRequest(request.ToJson());
                var metricsSetting = Response.FromJson(response).Payload;
                // Only the exact text true enables UDS; a missing result, any other value or any
                // exception gives false.
                return ((JObject.Parse(metricsSetting))["result"])?.ToString() == "true";
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"【UDSTelemetry】Encounter error when checking UDS: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Log exception to the engage telemetry
        /// </summary>
        /// <param name="exception"></param>
        private void LogException(Exception exception)
        {
            try
            {
                // Get exception info
                string exceptionType = exception.GetType().FullName;
                string exceptionMessage = exception.GetTranslatedExceptionMessage("en-US");
                // Only the stack trace is RSA-encrypted, using the embedded public key at 3072
                // bits; the exception type and message are sent as plain text.
                string stackTrace = exception.GetStackTrace();
                // Encrypt stackTrace with the public key
                string encryptedTrace = RsaHelper.Encrypt(stackTrace, StackTracePublicKey, 3072);

                // AddinVersion comes from the assembly that defines UdsEvent, not from this
                // responder's assembly.
                var eData = new
                {
                    ExceptionType = exceptionType,
                    ExceptionMessage = exceptionMessage,
                    StackTrace = encryptedTrace,
                    AddinName = "UDSEngageTelemetryAddin",
                    AddinVersion = typeof(UdsEvent).Assembly.GetName().Version.ToString()
                };

                // EventDate is local time with a colon offset such as +08:00, a form
                // NormalizeEventTime would return unchanged.
                var request = new LogEventRequestEx
                {
                    AppKey = "<APP_KEY>",
                    AppName = "GarneVelAddinHost",
                    AppVersion = Assembly.GetEntryAssembly()?.GetName().Version.ToString(),
                    EventName = "UnhandledException",
                    EData = eData.ToJson(),
                    EventDate = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz",System.Globalization.CultureInfo.InvariantCulture),
                    UserLid = Helper.GetLogonUserId(),
                    AutoTrimPii = false,
                    EventType = EventType.NormalEvent,
                };

                // Goes straight to PostToDb and skips PreCheck, ValidateRequest and the metrics
                // policy, so exception events are queued in the normal table whatever the
                // allow-lists hold.
                PostToDb(request);
            }
            catch (Exception ex)
            {
                // Errors while reporting are only logged as a warning, so LogException never
                // throws back into its callers.
                LogUtil.Logger.Warn(ex.Message);
            }
        }

        private Response HandleMetricRequest(string payload, EventType eventType)
        {
            // The error code from the implementation becomes both the numeric code and its
            // description, and the full payload is logged at Info level.
            MetricsPreferenceResponder.SettingOptinDoneSignal.WaitOne();
            var response = new Response();
            var code = HandleMetricRequestImpl(payload, eventType);
            response.ErrorCode = (int)code;
            response.ErrorDesc = ErrorDescription.ToDescription(code);
            LogUtil.Logger.Info($"Result of metric event [{eventType}]: {response.ErrorDesc} for \n {payload}");
            return response;
        }

        /// <summary>
        /// Works on the raw JSON text before parsing, so matches depend on exact spelling and
        /// spacing. Three kinds of payload are judged by the logged-on user's policy: those
        /// carrying the service's own app name, those with an empty SID written as "SID": "" with a
        /// space, and those with no "SID": key.
        /// </summary>
        private ErrorCode PreCheck(string payload, EventType eventType)
        {
            // If collection disabled, Only no-preload events/messages, carrying no userId formatter can be allowed through.
            if (payload.Contains(@"""AppName"":""GarneVelService""") || // trigger to upload, preload source
                payload.Contains(@"""SID"": """"") || // metrics events emitted by VGC client itself, carrying no userId formatter
                !payload.Contains(@"""SID"":")) // log message that goes through API other than gRPC client
            {
                // get user id
                string logonUserId = Helper.GetLogonUserId();
                var disabled = _addinContext.GetMetricsPolicy(logonUserId).IsToggleDisabled();
                // Example: {"AppKey":"k","AppName":"a"} has no SID key, so when that user's toggle
                // is disabled a NormalEvent returns CollectionDisabled while an EnforcedEvent
                // passes.
                if (disabled && (eventType == EventType.NormalEvent || eventType == EventType.ImmediateEvent))
                {
                    return ErrorCode.CollectionDisabled;
                }
            }

            return ErrorCode.Success;
        }

        private ErrorCode HandleMetricRequestImpl(string payload, EventType eventType)
        {
            // ExceedLengthRang also counts null and empty payloads as too long, so they return
            // this code before any other check.
            if (ExceedLengthRang(payload))
            {
                return ErrorCode.ExceedLengthRang;
            }

            // PreCheck runs on the raw text, so a collection-disabled payload is refused without
            // being deserialized.
            var errorPreCheck = PreCheck(payload, eventType);
            if (errorPreCheck != ErrorCode.Success)
            {
                return errorPreCheck;
            }

            if (string.IsNullOrEmpty(payload))
            {
                return ErrorCode.InvalidJson;
            }

            // parse payload to LogEventRequest object
            var request = ParseRequest<LogEventRequestEx>(payload);
            if (request == null)
            {
                return ErrorCode.InvalidJson;
            }
            else if (string.IsNullOrEmpty(request.SID))
            {
                request.SID = Helper.GetLogonUserId();
            }

            // The command's type overrides whatever EventType the payload carried, so validation
            // and table choice follow the command.
            request.EventType = eventType;
            var policy = _addinContext.GetMetricsPolicy(request.SID);
            var errorCode = ValidateRequest(request, policy);
            if (errorCode != ErrorCode.Success)
            {
                return errorCode;
            }

            // Attach tag for internal diagnosos and improvement purpose
            request.Tag = Helper.CreateEventTag(this);
            request.EventDate = NormalizeEventTime(request.EventDate);

            // An immediate event is first sent as a one-record group through the LUDP broker; the
            // send status is stored on the request, and the event is still queued to the DB
            // whether or not the send succeeded.
            if (eventType == EventType.ImmediateEvent)
            {
                // Pre-post
                var dataRecord = this.ConvertToDataRecord(request);
                var status = _ludpBroker.SendAsGroup(new List<MetricDataRecord>() { dataRecord });
                request.PrePost = true;
                request.PrePostSuccess = status;
            }
            // The UDS copy runs without being awaited, and its outcome never affects the returned
            // code.
            if (_udsMetricsEnabled)
            {
                // Send the event to UDS if enabled
                // Execute asynchronously to avoid blocking the main thread
                Task.Run(() =>
                {
                    LogDataWithUdsSdk(request);
                });
            }

            // persist event
            var postResult = PostToDb(request);
            // A null handle skips the wait; the returned code shows only whether the event was
            // queued, not whether the write finished in time.
            bool? isPersisted = postResult.Item2?.WaitOne(PersistentTimeout);
            LogUtil.Logger.Info($"Storage task done ? - {isPersisted}");
            return postResult.Item1;
        }

        /// <summary>
        /// Order matters: the full-package shape is checked first, then required fields (which may
        /// fill AppVersion), then the allow-list; after that AutoTrimPii is cleared unless the
        /// toggle is disabled, and finally the policy decides.
        /// </summary>
        private ErrorCode ValidateRequest(LogEventRequestEx request, MetricsPolicy policy)
        {
            // check package format first
            if (request.EventType == EventType.FullPackageEvent)
            {
                if (!IsFullPackageFormat(request.EData))
                {
                    return ErrorCode.InvalidFullPackage;
                }
            }

            // check valid format
            var validResult = IsValidFormat(request);
            if (validResult != ErrorCode.Success)
            {
                return validResult;
            }

            // check white list
            bool isEnforced = (request.EventType >= EventType.EnforcedEvent && request.EventType <= EventType.FullPackageEvent);
            // Types 2 to 4 (EnforcedEvent, EnforcedAutoTrimPiiEvent, FullPackageEvent) count as
            // enforced and use the enforced allow-list; Normal and Immediate use the regular one.
            if (!IsInWhiteList(request, isEnforced))
            {
                // preload app key not in white list
                return ErrorCode.NotInWhiteList;
            }

            // toggle off, events still generated but flagged with autoTrimPii as false
            request.AutoTrimPii &= policy.IsToggleDisabled();

            // check collection enabled
            if (policy.IsMetricsAllowed(_addinContext, isEnforced)) // Only diagnostics events/messages can be allowed through
            {
                return ErrorCode.Success;
            }
            else // The request will be reject when telemetry is not enabled.
            {
                return ErrorCode.CollectionDisabled;
            }
        }

        private ManualResetEvent SaveToDb(List<LogEventRequestEx> events, TableType tableType)
        {
            var tableBroker = _sqliteBroker.GetTableBroker(tableType);
            // A missing table broker logs an error and returns null, so the list is not stored.
            if (tableBroker == null)
            {
                LogUtil.Logger.Error("Encounter DB error when trying to push metric data to DB");
                return null;
            }

            // Example: two events are queued and the queue's completion handle is returned; five
            // events are written at once and null is returned, leaving the caller nothing to wait
            // on.
            if (events.Count < 3) // Reduce DB writing overhead
            {
                return tableBroker.AddEventToQueue(events).Item2;
            }
            else // Prefer immediate DB writing over too many events
            {
                tableBroker.PersistToDbImmediately(events);
                return null;
            }
        }

        private Tuple<ErrorCode, ManualResetEvent> PostToDb(LogEventRequestEx logEventRequest)
        {
            // Returns the result code with the queue's wait handle; the handle can be present even
            // when queuing failed, and it is null when the table broker is missing.
            TableType tableType = ConvertToTableType(logEventRequest.EventType);
            var tableBroker = _sqliteBroker.GetTableBroker(tableType);
            if (tableBroker == null)
            {
                LogUtil.Logger.Error("Encounter DB error when trying to push metric data to DB");
                return new Tuple<ErrorCode, ManualResetEvent>(ErrorCode.DbError, null);
            }

            var postResult = tableBroker.AddEventToQueue(logEventRequest);

            if (!postResult.Item1)
            {
                return new Tuple<ErrorCode, ManualResetEvent>(ErrorCode.DbError, postResult.Item2);
            }

            // The event is serialized for the trace line only when this level check passes.
            if (LogUtil.Logger.CurrentLevel >= LogLevel.Trace)
            {
                LogUtil.Logger.Trace($"Push metrics to persistent queue: {logEventRequest.ToJson()}");
            }

            return new Tuple<ErrorCode, ManualResetEvent>(ErrorCode.Success, postResult.Item2);
        }

        private T ParseRequest<T>(string payload)
        {
            // Any deserialization error is logged with the full payload and yields default(T),
            // which is null for these request classes; a payload of the literal null also yields
            // null.
            try
            {
                return JsonConvert.DeserializeObject<T>(payload);
            }
            catch
            {
                LogUtil.Logger.Error("Invalid payload when parsing the request: " + payload);
            }
            return default;
        }

        private bool ExceedLengthRang(string requestData)
        {
            // The limit applies to string length in characters, and null or empty input also
            // counts as exceeding it.
            const int maxSize = 20000000; // 20 MB
            return string.IsNullOrEmpty(requestData) || requestData.Length > maxSize;
        }

        /// <summary>
        /// Check app key whether in white list
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        private bool IsInWhiteList(LogEventRequest requestData, bool enforced)
        {
            // The key is the lower-cased app key and app name joined by a hyphen, so AppKey ABC
            // and AppName MyApp give abc-myapp; a null key or name would throw here, but
            // IsValidFormat rejects both first.
            string key = requestData.AppKey.ToLowerInvariant() + "-" + requestData.AppName.ToLowerInvariant();
            if (enforced)
            {
                if (!_addinContext.AppWhiteListForEnforcedApi.Contains(key))
                {
                    return false;
                }
            }
            else
            {
                if (!_addinContext.AppWhiteList.Contains(key))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsFullPackageFormat(string packageData)
        {
            LudpEvent ludpEvent;
            try
            {
                // Valid only when EData deserializes as a LudpEvent with AInfo, DInfo, Events and
                // UInfo all present; malformed JSON returns false rather than throwing.
                ludpEvent = JsonConvert.DeserializeObject<LudpEvent>(packageData);
            }
            catch
            {
                return false;
            }
            return ludpEvent?.AInfo != null && ludpEvent.DInfo != null && ludpEvent.Events != null && ludpEvent.UInfo != null;
        }

        /// <summary>
        /// Check request format is valid.
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        private ErrorCode IsValidFormat(LogEventRequest requestData)
        {
            // Key, name and event name are checked in that order, so the first missing one decides
            // the error code; a missing version is filled in instead of rejected, which changes
            // the request itself.
            if (string.IsNullOrEmpty(requestData.AppKey))
            {
                return ErrorCode.MissingAppKey;
            }
            if (string.IsNullOrEmpty(requestData.AppName))
            {
                return ErrorCode.MissingAppName;
            }
            if (string.IsNullOrEmpty(requestData.AppVersion))
            {
                // In general, all the API calls will pass the app version to request.
                // If that's not the case, we will fill app version as 'unknown' and log a warning message.
                requestData.AppVersion = "unknown";
                LogUtil.Logger.Warn($"Missing app version: {requestData.ToJson()}");
            }
            if (string.IsNullOrEmpty(requestData.EventName))
            {
                return ErrorCode.MissingEventName;
            }

            return ErrorCode.Success;
        }

        private MetricDataRecord ConvertToDataRecord(LogEventRequestEx request)
        {
            // Builds the record for immediate pre-posting: SID becomes UserId, FailCount starts at
            // zero, and CreateTime is the current UTC time with a Z suffix, unlike the offset form
            // used for EventDate.
            return new MetricDataRecord
            {
                UserId = request.SID,
                UserLId = request.UserLid,
                AppKey = request.AppKey,
                AppName = request.AppName,
                AppVersion = request.AppVersion,
                EventName = request.EventName,
                EventDate = request.EventDate,
                EventData = request.EData,
                FailCount = 0,
                CreateTime = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                Extension = Helper.PickExtension(request),
            };
        }

        private TableType ConvertToTableType(EventType eventType)
        {
            // Immediate events share the normal table, and any value outside the named cases also
            // goes to the normal table.
            switch (eventType)
            {
                case EventType.EnforcedEvent:
                case EventType.EnforcedAutoTrimPiiEvent:
                    return TableType.EnforcedEventTable;
                case EventType.FullPackageEvent:
                    return TableType.EnforcedFullPackageEventTable;
                default:
                    return TableType.NormalEventTable;
            }
        }

        private string NormalizeEventTime(string eTime)
        {
            // expect yyyy-MM-ddTHH:mm:sszzz, but microsoft add extra '.' and decimals, like this yyyy-MM-ddTHH:mm:ss.fffffffzzz
            eTime = eTime ?? string.Empty;
            // like 2018-09-30T15:47:32.3987620-07:00
            var index = eTime.Length - 6;
            // First case: a sign six characters from the end marks a colon offset that is already
            // present, so the string is returned unchanged, as with T15:47:32.3987620-07:00; any
            // string whose sixth-from-last character is - or + takes this path without being
            // parsed.
            if (index > 0)
            {
                if (eTime[index] == '-' || eTime[index] == '+')
                {
                    return eTime;
                }
            }
            // like 2018-09-30T15:47:32.3987620Z, or others
            index = eTime.Length - 5;
            // Second case: a sign five characters from the end marks an offset without a colon, as
            // in T15:47:32-0700; the string is reparsed into the standard form, or, if parsing
            // fails, a colon is inserted before the last two digits to give -07:00.
            if (index > 0)
            {
                if (eTime[index] == '-' || eTime[index] == '+')
                {
                    if (DateTimeOffset.TryParse(eTime, out DateTimeOffset stdTime))
                    {
                        return stdTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                    return eTime.Insert(eTime.Length - 2, ":");
                }
            }
            // Third case: a trailing Z that parses under the invariant culture is reformatted with
            // a zero offset, so T15:47:32Z becomes T15:47:32+00:00.
            if (eTime.EndsWith("Z", StringComparison.OrdinalIgnoreCase) &&
                DateTimeOffset.TryParse(eTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTimeOffset utcTime))
            {
                return utcTime.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);
            }
            // Anything else, including null, empty or unparsable values, is replaced by the
            // current local time.
            return System.DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz",System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
