using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Model;
using Common.Model.Sql;
using Common.Utils;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Common.MetricsUploader
{
    /// <summary>
    /// Sends the stored events once every transmission interval, or at once when asked: table by
    /// table, up to PackagesPerUpload packages of PackageSize events in all. Sent rows are marked
    /// sent, rows of a failed package get one more failure and wait for the next round; then the
    /// old rows are cleaned.
    /// </summary>
    public class AddinMetricsUploader : IAddinMetricsUploader
    {
        private static readonly TableType[] TableTypes =
        {
            TableType.NormalEventTable,
            TableType.EnforcedEventTable,
            TableType.EnforcedFullPackageEventTable
        };

        /// <summary>
        /// Milliseconds between two packages, so one round does not flood the server.
        /// </summary>
        private const int PackageInterval = 200;

        private readonly IAddinContext _addinContext;
        private readonly ISqliteDbBroker _sqliteDbBroker;
        private readonly ILudpBroker _ludpBroker;
        private readonly ICustomTimer _timer;
        private readonly IRegistryQuery _registryHelper;
        private readonly IAutoResetEvent _wakeSignal;
        private readonly object _startLock = new object();
        private Thread _uploadThread;
        private volatile bool _exit;
        private volatile bool _transmitRequested;
        private DateTime _lastAttempt = DateTime.MinValue;

        public AddinMetricsUploader(IAddinContext addinContext, ISqliteDbBroker sqliteDbBroker, ILudpBroker ludpBroker,
            ICustomTimer timer, IRegistryQuery registryHelper, IAutoResetEvent wakeSignal)
        {
            _addinContext = addinContext;
            _sqliteDbBroker = sqliteDbBroker;
            _ludpBroker = ludpBroker;
            _timer = timer;
            _registryHelper = registryHelper;
            _wakeSignal = wakeSignal;

            if (_addinContext == null || _sqliteDbBroker == null || _ludpBroker == null || _timer == null ||
                _registryHelper == null || _wakeSignal == null)
            {
                throw new Exception("Invalid dependencies for AddinMetricsUploader");
            }
        }

        public bool IsUpLoading { get; private set; }

        public void Start()
        {
            lock (_startLock)
            {
                if (_uploadThread != null)
                {
                    return;
                }

                _exit = false;
                _uploadThread = new Thread(Run) { Name = "metrics_upload_thread" };
                _uploadThread.Start();
            }
        }

        /// <summary>
        /// Ends the upload thread after the round under way, or a round already asked for.
        /// </summary>
        public void TryQuit()
        {
            _exit = true;
            _wakeSignal.Set();
        }

        public void TriggerTransmit()
        {
            _transmitRequested = true;
            _wakeSignal.Set();
        }

        private void Run()
        {
            while (!_exit)
            {
                _wakeSignal.WaitOne(GetWaitTime());

                if (_transmitRequested || IsTransmissionDue())
                {
                    _transmitRequested = false;
                    Transmit();
                }
            }

            Logger.Info("metrics upload thread exits");
        }

        /// <summary>
        /// Milliseconds until the interval since the last transmission, or the last attempt (one
        /// that found no network or could not record its date), is over; at least 0.
        /// </summary>
        private int GetWaitTime()
        {
            var last = Helper.GetLastTransmissionDate(_registryHelper);
            var elapsed = (DateTime.Now - (last > _lastAttempt ? last : _lastAttempt)).TotalMilliseconds;
            var wait = _addinContext.TransmissionInterval - elapsed;
            return (int)Math.Max(0, Math.Min(wait, int.MaxValue));
        }

        private bool IsTransmissionDue()
        {
            return !_exit && GetWaitTime() == 0;
        }

        private void Transmit()
        {
            _lastAttempt = DateTime.Now;
            IsUpLoading = true;
            try
            {
                if (!Ioc.NetworkStatusMonitor.NetworkAvailable)
                {
                    Logger.Info("Skip uploading metrics since the network is unavailable");
                    return;
                }

                var systemUser = _addinContext.SystemUserId;
                var logonUser = _addinContext.LogonUserId;
                var packages = 0;

                foreach (var tableType in TableTypes)
                {
                    var table = _sqliteDbBroker.GetTableBroker(tableType);
                    while (table != null && packages < _addinContext.PackagesPerUpload)
                    {
                        var records = table.GetEvents(systemUser, logonUser, _addinContext.PackageSize);
                        if (records == null || records.Count == 0)
                        {
                            break;
                        }

                        packages++;
                        // A package that fails stays in the table; the rest of this table waits
                        // for the next round.
                        if (!SendPackage(table, records))
                        {
                            break;
                        }

                        _timer.Sleep(PackageInterval);
                    }
                }

                Helper.SetLastTransmissionDate(_registryHelper, DateTime.Now);
                Logger.Info($"Metrics transmission done, packages: {packages}");

                _sqliteDbBroker.CleanData(_addinContext.DataRemainTime);
                _sqliteDbBroker.CleanOutdatedData();
                var report = _sqliteDbBroker.GetTableReport();
                Logger.Info($"Metrics db size: {_sqliteDbBroker.GetDbSize()}, " +
                            $"unsent rows: {report?.NormalEventTable.UnSentRows}/{report?.EnforcedEventTable.UnSentRows}/{report?.EnforcedFullPackageEventTable.UnSentRows}");
            }
            catch (Exception e)
            {
                Logger.Error("Failed to upload metrics: " + e.Message);
            }
            finally
            {
                IsUpLoading = false;
            }
        }

        /// <summary>
        /// A full-package row is sent alone; other rows are sent in groups that share user, app and
        /// trim setting, since one envelope carries one user and one app.
        /// </summary>
        private bool SendPackage(ISqliteTableBroker table, List<MetricDataRecord> records)
        {
            var sent = new List<long>();
            var failed = new List<MetricDataRecord>();

            if (table.FullPackaged)
            {
                foreach (var record in records)
                {
                    if (_ludpBroker.SendFullPackagedEvent(record))
                        sent.Add(record.Id);
                    else
                        failed.Add(record);
                }
            }
            else
            {
                var groups = new Dictionary<string, List<MetricDataRecord>>();
                foreach (var record in records)
                {
                    groups.CreateIfNoExist(GetGroupKey(record)).Add(record);
                }

                foreach (var group in groups.Values)
                {
                    if (_ludpBroker.SendAsGroup(group))
                        sent.AddRange(group.Select(record => record.Id));
                    else
                        failed.AddRange(group);
                }
            }

            if (sent.Count > 0)
            {
                table.MarkAsDeleted(sent);
            }

            if (failed.Count > 0)
            {
                table.MarkAsFail(failed);
            }

            return failed.Count == 0;
        }

        private static string GetGroupKey(MetricDataRecord record)
        {
            return string.Join("\n", record.UserId, record.UserLId, record.AppKey, record.AppName, record.AppVersion,
                ExtensionSetting.TakeAutoTrimPiiValue(record.Extension));
        }
    }
}
