using System;
using Common.Utils;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;

namespace Common.Entry
{
    /// <summary>
    /// The shared entry of the telemetry add-ins: it names the add-in's database, loads the cloud
    /// settings (cloudsettings.json in the add-in's folder under AddinConfigRoot), starts the uploader and routes each request through the dispatcher to the
    /// responders that Ioc builds.
    /// </summary>
    public abstract class AddinEntry : AddinBase
    {
        private readonly RequestDispatcher _dispatcher;

        /// <param name="dbName">File name of the add-in's SQLite database.</param>
        protected AddinEntry(string dbName)
        {
            // The cloud settings are read before Ioc builds the context that keeps them.
            AddinEnvironment.Setup(Name);

            // Read back by SqliteDbBroker and MetricsPreferenceResponder; the first add-in of the
            // process names them.
            Ioc.RegisterString(dbName, "dbName");
            Ioc.RegisterString(Name, "addinName");

            try
            {
                Ioc.AddinContext.LoadSettings();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to load the telemetry settings: " + e.Message);
            }

            _dispatcher = new RequestDispatcher(Ioc.TelemetryResponder);
            Ioc.AddinMetricsUploader.Start();
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // RPC callers name the app as {"Params":{"AppId":...,"State":"On"}}; the responders read the
            // {"app":{"id":...,"metricCollectionState":"on"}} of the contract.
            var app = req.Contract == "MetricPreferences" && req.Payload?.Contains("\"Params\"") == true ? JObject.Parse(req.Payload)["Params"] : null;
            if (app != null)
            {
                req.Payload = new JObject { ["app"] = new JObject { ["id"] = app["AppId"], ["metricCollectionState"] = ((string)app["State"])?.ToLower() } }.ToString();
            }
            return _dispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// Each scheduled wake also sends the events copied to the UDS client.
        /// </summary>
        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Ioc.TelemetryResponder.SyncWithUds();
        }

        /// <summary>
        /// Stops the uploader and the table writers; a write or upload under way finishes first.
        /// </summary>
        public override void OnExiting()
        {
            Ioc.AddinMetricsUploader.TryQuit();
            Ioc.SqliteDbBroker.TryQuit();
        }
    }
}
