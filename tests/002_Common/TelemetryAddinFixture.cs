using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Common.Utils;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.RegistryUtil;
using GarneVel.Addin;
using Stubs.Servers;

namespace Tests.Common
{
    /// <summary>
    /// Loads the telemetry add-in (014) through MEF as the host does, with cloud settings whose
    /// geoMap points the uploads at a stand-in server on 127.0.0.1.
    /// </summary>
    public sealed class TelemetryAddinFixture : IDisposable
    {
        public const string OptedInSid = "S-1-5-18";
        public const string OptedOutSid = "S-1-5-21-1-2-3-1001";

        private readonly LocalWebServer _server = new LocalWebServer();

        public IAddin Addin { get; }

        public ConcurrentQueue<string> Posts => _server.Posts;

        public int ServerStatus { get => _server.Status; set => _server.Status = value; }

        public TelemetryAddinFixture()
        {
            var registry = new RegistryHelper();
            registry.WriteValue($@"HKEY_USERS\{OptedInSid}\Software\Evritra\VantageService", "EvritraWelcomeMetrics", "true");
            registry.WriteValue($@"HKEY_USERS\{OptedOutSid}\Software\Evritra\VantageService", "EvritraWelcomeMetrics", "false");

            ((AddinContext)Ioc.AddinContext).CloudSettings = new Dictionary<string, string>
            {
                ["appWhiteList"] = "K1-App1",
                ["appWhiteListForEnforcedApi"] = "K1-App1",
                ["packageSize"] = "100",
                ["packagesPerUpload"] = "50",
                ["skipError"] = "400",
                ["dataRemainTime"] = "7.00:00:00",
                ["transmissionInterval"] = "01:00:00",
                ["geoMap"] = $"*={_server.BaseUrl}ludp",
                ["adPolicy-container"] = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Evritra\Metrics",
                ["adPolicy-item"] = "MetricsEnabled",
                ["adPolicy-enabledValue"] = "1",
                ["adPolicy-disabledValue"] = "0",
                ["userPreference-container"] = @"HKEY_CURRENT_USER\Software\Evritra\VantageService",
                ["userPreference-item"] = "EvritraWelcomeMetrics",
                ["userPreference-enabledValue"] = "true",
                ["userPreference-disabledValue"] = "false",
            };

            Addin = new CompositionContainer(new AssemblyCatalog(typeof(GenericTelemetryAddin.AddinEntry).Assembly))
                .GetExportedValues<IAddin>().Single(a => a.Name == "GenericTelemetryAddin");
        }

        public Response Send(string contract, string command, string payload)
        {
            return Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, null);
        }

        /// <summary>
        /// The payload of one event of app K1/App1; extra is added JSON members.
        /// </summary>
        public static string Event(string name, string sid, string extra = "")
        {
            return "{\"AppKey\":\"K1\",\"AppName\":\"App1\",\"AppVersion\":\"1.0\",\"EData\":\"{\\\"a\\\":1}\"," +
                   (name == null ? "" : $"\"EventName\":\"{name}\",") + $"\"SID\":\"{sid}\"{extra}}}";
        }

        /// <summary>
        /// The rows of the add-in's database table with that event name: sent_time, fail_count,
        /// user_id, extension, event_date.
        /// </summary>
        public List<string[]> Rows(string table, string eventName)
        {
            var path = Path.Combine(VantageConfigUtil.AddinConfigRoot, "GenericTelemetryAddin", "telemetry_data.db");
            using (var connection = new SQLiteConnection($"Data Source={path}"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(
                    $"select sent_time, fail_count, user_id, extension, event_date from {table} where event_name = @name", connection))
                {
                    command.Parameters.AddWithValue("@name", eventName);
                    var rows = new List<string[]>();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            rows.Add(Enumerable.Range(0, 5).Select(i => reader[i] is DBNull ? null : reader[i].ToString()).ToArray());
                    return rows;
                }
            }
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        public void Dispose()
        {
            Addin.OnExiting();
            _server.Dispose();
        }
    }
}
