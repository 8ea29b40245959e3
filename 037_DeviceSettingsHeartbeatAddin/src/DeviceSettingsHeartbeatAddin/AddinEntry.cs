/*
 * Runs daily upkeep tasks for the host service whenever the scheduler fires, a user session
 * changes, or a custom event arrives. Scheduler and session events refresh the menu state and the
 * file assistant tag, and scheduler events also decide which heartbeat metrics to send.
 * Once-per-day gating is done by storing Unix-epoch seconds as QWORD values under one HKCU key and
 * comparing calendar days. Custom events with two specific names are passed to the discovery-page
 * toast agent, and other requests go straight to RequestDispatcher.
 */
using GarneVel.Addin;
using Microsoft.Win32;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using DeviceSettingsHeartbeatAddin.Entry;
using DeviceSettingsHeartbeatAddin.Toast;

namespace DeviceSettingsHeartbeatAddin
{
    /// <summary>
    /// The MEF Export attribute lets the host's composition find this class as an IAddin
    /// implementation.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public AddinEntry()
        {

        }

        public override string Name
        {
            get
            {
                return "DeviceSettingsHeartbeatAddin";
            }
        }

        [ExcludeFromCodeCoverage]
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// Order per scheduler tick: menu refresh, then heartbeat metrics, then the file assistant
        /// tag; each step is independent of the others' results.
        /// </summary>
        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
            UpdateMenuItem();
            UpdateHeartbeatMetrics();
            FileAssistantTag.UpdateFileAssistantTagByHypothesis();
        }

        /// <summary>
        /// Session changes repeat the menu and tag refresh but never send heartbeat metrics.
        /// </summary>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIntentedJson());
            UpdateMenuItem();
            FileAssistantTag.UpdateFileAssistantTagByHypothesis();
        }

        /// <summary>
        /// Null events are ignored; the two name checks are separate ifs, so each event is compared
        /// against both names.
        /// </summary>
        public override void OnCustomEvents(Event e)
        {
            if (e != null)
            {
                Logger.Info($"{e.ToIntentedJson()}");
                if (e.Name == "PostOOBEQuietPeriodEndEvent")
                {
                    Logger.Info($"PostOOBEQuietPeriodEndEvent Trigger");
                    var toast = DiscoveryPageToastAgent.Instance;
                    toast.PopupToast();
                }

                if (e.Name == "DeviceSettingsHeartbeatAddin_MessagingNotification")
                {
                    DiscoveryPageToastAgent.Instance.ReceiveNotifyMessageCallback(e);
                }
            }
        }

        /// <summary>
        /// Returns true when the stored time for itemName falls on an earlier calendar day than
        /// today; unlike CheckSpanTime it writes nothing back, so it keeps returning true until the
        /// stored value reaches today's date.
        /// </summary>
        private bool CheckMenuUpdateSpanTime(string itemName)
        {
            // Ticks divided by 10,000,000 gives seconds: min is 946684800, the seconds from 1970
            // to 2000, and max is the last whole second DateTime can hold, so clamping keeps the
            // later conversion back to a DateTime in range.
            var min = (new DateTime(2000, 1, 1) - new DateTime(1970, 1, 1)).Ticks / 10000000;
            var max = (DateTime.MaxValue - new DateTime(1970, 1, 1)).Ticks / 10000000;

            var ts = min;

            using (var regkey = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                if (regkey != null)
                {
                    // A missing value yields min, so a first run reads as a date in 2000 and
                    // always counts as due.
                    ts = (long)regkey.GetValue(itemName, min);
                    if (ts < min)
                    {
                        ts = min;
                    }
                    else if (ts > max)
                    {
                        ts = max;
                    }
                }
            }

            var dtnow = DateTime.Today;
            // Seconds are turned back into a date with the time part dropped, so the check is by
            // day: stored at 23:59 yesterday and run at 00:01 today gives delta 1 (true); stored
            // earlier today gives 0 (false); a future stored time gives a negative delta (false).
            var dtlast = (new DateTime(1970, 1, 1) + TimeSpan.FromTicks(ts * 10000000)).Date;

            var delta = (dtnow - dtlast).Days;

            Logger.Info(string.Format("key: {0} dtlast: {1}, dtnow: {2}, span: {3}", itemName, dtlast, dtnow, delta));

            if (delta > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same day check as CheckMenuUpdateSpanTime, but when due it stamps the current time, so
        /// each value name lets its caller proceed at most once per calendar day.
        /// </summary>
        private bool CheckSpanTime(string itemName)
        {
            var min = (new DateTime(2000, 1, 1) - new DateTime(1970, 1, 1)).Ticks / 10000000;
            var max = (DateTime.MaxValue - new DateTime(1970, 1, 1)).Ticks / 10000000;

            var ts = min;

            using (var regkey = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                if (regkey != null)
                {
                    ts = (long)regkey.GetValue(itemName, min);
                    if (ts < min)
                    {
                        ts = min;
                    }
                    else if (ts > max)
                    {
                        ts = max;
                    }
                }
            }

            var dtnow = DateTime.Today;
            var dtlast = (new DateTime(1970, 1, 1) + TimeSpan.FromTicks(ts * 10000000)).Date;

            var delta = (dtnow - dtlast).Days;

            Logger.Info(string.Format("key: {0} dtlast: {1}, dtnow: {2}, span: {3}", itemName, dtlast, dtnow, delta));

            if (delta > 0)
            {
                using (var regkey = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
                {
                    if (regkey != null)
                    {
                        // Now minus the epoch stores local wall-clock seconds, matching the local
                        // DateTime.Today used on read; QWord keeps the type that the (long) cast
                        // expects.
                        regkey.SetValue(itemName, (DateTime.Now - new DateTime(1970, 1, 1)).Ticks / 10000000, RegistryValueKind.QWord);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// True if any of the four uninstall keys in Helper exists; exceptions are logged and give
        /// false.
        /// </summary>
        private bool IsInstalledBaiyingApp()
        {
            bool rc = false;

            try
            {
                string[] regvalues = new string[]
                {
                    Helper.REGVAL_BAIYING_DAAS,
                    Helper.REGVAL_BAIYING_MOBILE,
                    Helper.REGVAL_BAIYING_PRELOAD,
                    Helper.REGVAL_BAIYING_OFFICIAL
                };

                // The 32-bit registry view is opened explicitly, so these uninstall entries are
                // looked up in the 32-bit part of HKLM even from a 64-bit process.
                using (var regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    foreach (string regvalue in regvalues)
                    {
                        using (var key = regkey.OpenSubKey(regvalue))
                        {
                            if (key != null)
                            {
                                rc = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception on check Baiying installation: " + ex.Message);
            }

            return rc;
        }

        /// <summary>
        /// Calls MenuUpdate.CheckMenuStatus only when the stored menu update time is on an earlier
        /// day.
        /// </summary>
        private void UpdateMenuItem()
        {
            if (CheckMenuUpdateSpanTime(Helper.REGVAL_LAST_MENU_UPDATE_TIME))
            {
                Logger.Info("UpdateMenuItem->CheckMenuUpdateSpanTime True");
                MenuUpdate.CheckMenuStatus();
            }
            else
            {
                Logger.Info("UpdateMenuItem->CheckMenuUpdateSpanTime False");
            }
        }

        /// <summary>
        /// Builds three flags and calls HeartBeatMetrics once; any exception is caught and logged
        /// at Info level, so a failed check skips this tick.
        /// </summary>
        private void UpdateHeartbeatMetrics()
        {
            try
            {
                bool vantageMetrics = false;
                bool baiyingMetrics = false;
                bool checkRouteCap = false;

                // A toggle counts as on only for the string "1"; a missing key or value leaves it
                // off.
                using (var regkey = Registry.CurrentUser.OpenSubKey("Software\\Evritra\\Metrics"))
                {
                    if (regkey != null)
                    {
                        string vantageValue = (string)regkey.GetValue("com.evritra.companion", "0");
                        string baiyingValue = (string)regkey.GetValue("baiying", "0");
                        vantageMetrics = vantageValue == "1";
                        baiyingMetrics = baiyingValue == "1";

                        Logger.Info("Metrics toggle status: Vantage=[" + vantageValue + "], Baiying=[" + baiyingValue + "]");
                    }
                }

                if (vantageMetrics)
                {
                    vantageMetrics = CheckSpanTime(Helper.REGVAL_LAST_HEARTBEAT_METRIC_TIME);
                }

                if (baiyingMetrics)
                {
                    // With &&, CheckSpanTime runs and stamps its time only when the app is
                    // installed, so an uninstalled app leaves its daily slot unused.
                    baiyingMetrics = IsInstalledBaiyingApp() && CheckSpanTime(Helper.REGVAL_LAST_BAIYING_HEARTBEAT_TIME);
                }

                // The route capability check ignores both toggles and is due once per day on its
                // own stamp.
                checkRouteCap = CheckSpanTime(Helper.REGVAL_LAST_CHECK_ROUTECAP_TIME);

                // Each CheckSpanTime above has already run, so a due flag's stamp is written
                // before CheckMetricsStatus is called.
                if (vantageMetrics | baiyingMetrics | checkRouteCap)
                {
                    HeartBeatMetrics.CheckMetricsStatus(vantageMetrics, baiyingMetrics, checkRouteCap);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("UpdateHeartbeatMetrics: " + ex.Message);
            }
        }
    }
}
