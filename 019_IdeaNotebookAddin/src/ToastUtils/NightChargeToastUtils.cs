/*
 * Decides when to show a night charge toast and keeps its state as three values under a per-user
 * NightChargeToast registry key: a never-pop flag, a display counter capped at three, and the last
 * display time as a FILETIME. HandleBatteryNightChargeToast, which AddinEntry runs on the
 * NightChargeToastEvent schedule, checks the flag, the evening hour, AC power, night charge mode
 * and conservation mode. After those checks it asks RegShouldPopNightChargeToast under a lock,
 * pops the toast through ToastHelper and bumps the counter only on success.
 * UpdateNightChargeScheduleEvent uses the same state to register or remove that schedule, and
 * GetOfflineImagePath locates the toast image.
 */
using System;
using System.Reflection;
using GarneVel.Addin;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Microsoft.Win32;
using Evritra.Modern.Contracts.BatteryManagement;

namespace IdeaNotebookAddin.ToastUtils
{
    public static class NightChargeToastUtils
    {
        /// <summary>
        /// Once ToastCounter reaches this value, no further toast is shown and the schedule is
        /// removed.
        /// </summary>
        private const int NumOfMaxTimesOfNightChargeToast = 3;
        /// <summary>
        /// With 0, the test in RegShouldPopNightChargeToast needs TotalDays to be both above 0 and
        /// below 0, so the day gap never blocks a toast. A positive value would enforce a minimum
        /// gap in days.
        /// </summary>
        private const double NumOfDaysBetweenNightChargeToast = 0;
        
#region Registry Read/Write Night Charge Toast Counter & Last Display Time

        /*
         * The store type, RegistryKey $key\NeverPopNightChargeToast, is a REG_DWORD
         * 0: Battery midnight charge toast is enabled
         * 1: Battery midnight charge toast is disabled
         */
        public static bool RegSetNeverPopNightChargeToast(bool neverPop)
        {
            // CreateSubKey opens the key or creates it if it is absent, so writes work on first
            // use.
            var mainKey = Registry.CurrentUser;
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            if (valueKey == null)
            {
                mainKey.Close();
                return false;
            }
            // Stored as a DWORD of 1 or 0; RegQueryNeverPopNightChargeToast treats any value above
            // 0 as true.
            valueKey.SetValue("NeverPopNightChargeToast", neverPop ? 1 : 0, RegistryValueKind.DWord);
            valueKey.Close();
            mainKey.Close();

            return true;
        }
        
        public static bool RegQueryNeverPopNightChargeToast()
        {
            var mainKey = Registry.CurrentUser;
            // Because the key is created rather than opened, a query on first use also leaves an
            // empty key behind.
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            if (valueKey == null)
            {
                mainKey.Close();
                LogUtil.Logger.Info("Night charge toast registry key is null, regard \"NeverPopNightChargeToast\" as False");
                return false;
            }
            // A missing value means the flag was never set; it counts as false, so the toast stays
            // allowed.
            var neverPopVal = valueKey.GetValue("NeverPopNightChargeToast");
            if (neverPopVal == null)
            {
                valueKey.Close();
                mainKey.Close();
                LogUtil.Logger.Info("\"NeverPopNightChargeToast\" registry is null, regard as False");
                return false;
            }

            // Any positive DWORD, not only 1, counts as never-pop.
            var neverPop = Convert.ToInt32(neverPopVal) > 0;
            
            valueKey.Close();
            mainKey.Close();
            
            LogUtil.Logger.Info("\"NeverPopNightChargeToast\": " + neverPop);
            return neverPop;
        }

        public static bool RegSetNightChargeToastLastTime(long value)
        {
            var mainKey = Registry.CurrentUser;
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            if (valueKey == null)
            {
                mainKey.Close();
                return false;
            }
            // Stored as a QWORD holding a FILETIME from DateTime.ToFileTime; it is read back
            // through DateTime.FromFileTime.
            valueKey.SetValue("LastDisplayTime", value, RegistryValueKind.QWord);
            valueKey.Close();
            mainKey.Close();

            return true;
        }

        /// <summary>
        /// Returns null only when the key can't be obtained. A missing value returns 0, which
        /// FromFileTime maps to its epoch, so a first toast sees a very large elapsed time.
        /// </summary>
        public static long? RegQueryNightChargeToastLastTime()
        {
            var mainKey = Registry.CurrentUser;
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            if (valueKey == null)
            {
                mainKey.Close();
                return null;
            }
            var lastDisplayTime = valueKey.GetValue("LastDisplayTime");
            valueKey.Close();
            mainKey.Close();
            return lastDisplayTime != null ? Convert.ToInt64(lastDisplayTime) : 0;
        }

        /// <summary>
        /// Null means the key could not be obtained; a counter that was never written reads as 0.
        /// </summary>
        public static int? RegQueryNightChargeToastCounter()
        {
            var mainKey = Registry.CurrentUser;
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            if (valueKey == null)
            {
                mainKey.Close();
                return null;
            }
            var counter = valueKey.GetValue("ToastCounter");
            valueKey.Close();
            mainKey.Close();
            return counter != null ? Convert.ToInt32(counter) : 0;
        }
        
        public static bool RegSetNightChargeToastCounter(int value)
        {
            // Values outside 0 to 3 are rejected without writing, so this setter never stores a
            // counter above the cap.
            if (value < 0 || value > NumOfMaxTimesOfNightChargeToast)
            {
                return false;
            }

            var mainKey = Registry.CurrentUser;
            var valueKey = mainKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\NightChargeToast");
            
            if (valueKey == null)
            {
                mainKey.Close();
                return false;
            }

            valueKey.SetValue("ToastCounter", value, RegistryValueKind.DWord);
            mainKey.Close();
            valueKey.Close();

            return true;
        }
#endregion

#region Handling Logic

        /// <summary>
        /// Worked case: a counter of 1 with no stored time gives lastTime 0, so the elapsed time is
        /// far above zero, and with a zero-day gap the method returns true. A counter of 3 returns
        /// false at the first check.
        /// </summary>
        public static bool RegShouldPopNightChargeToast()
        {
            var counter = RegQueryNightChargeToastCounter();
            // A null counter (key unavailable) also blocks the toast, but only non-null counters
            // are logged.
            if (counter == null || counter < 0 || counter >= NumOfMaxTimesOfNightChargeToast)
            {
                if (counter != null)
                    LogUtil.Logger.Info("Should not pop night charge toast by counter: " + counter);
                return false;
            }
            
            var lastTime = RegQueryNightChargeToastLastTime();
            // Null here means the key could not be obtained, so no toast is shown.
            if (lastTime == null)
                return false;
            var currTime = DateTime.Now;
            var lastDisplayDateTime = DateTime.FromFileTime((long)lastTime);
            var timeSpan = currTime.Subtract(lastDisplayDateTime);
            
            // A negative span, such as after the clock moves back, also falls through to true
            // because of the > 0 test.
            if (timeSpan.TotalDays > 0 && timeSpan.TotalDays < NumOfDaysBetweenNightChargeToast)
                return false;
            
            return true;
        }

        /// <summary>
        /// Increments the counter and stamps the current local time, and does nothing once the cap
        /// is reached. Example: a counter of 2 becomes 3, and every later check then refuses the
        /// toast.
        /// </summary>
        public static void RegUpdateNightChargeToastValues()
        {
            var counter = RegQueryNightChargeToastCounter();
            if (counter == null || counter < 0 || counter >= NumOfMaxTimesOfNightChargeToast)
            {
                return;
            }
            
            RegSetNightChargeToastCounter((int)counter + 1);
            
            var dt = DateTime.Now;
            RegSetNightChargeToastLastTime(dt.ToFileTime());
        }
        
        /// <summary>
        /// Serializes the should-pop check, the pop and the counter update, so two concurrent
        /// handlers can't both pass the check on the same counter value.
        /// UpdateNightChargeScheduleEvent reads the counter under the same lock.
        /// </summary>
        private static readonly object gNightChargeToastLockObj = new object();
        public static void HandleBatteryNightChargeToast()
        {
            if (RegQueryNeverPopNightChargeToast())
            {
                LogUtil.Logger.Info("User has ever set night charge or entered power page by toast, or night charge mode is not OFF, will never pop battery night charge toast");
                return;
            }

            // DateTime.Hour runs from 0 to 23, so the effective window is 19:00 through 23:59
            // local time.
            var hour = DateTime.Now.Hour;
            if (hour < 19 || hour >= 24)
            {
                LogUtil.Logger.Info("Local time not between 19:00:00-23:59:59, will not pop battery night charge toast");
                return;
            }

            IBatteryManagement batteryMgmt = IdeaNotebookAgent.GetInstance();

            //AC Must be plugged in
            if (batteryMgmt.IsACIn() == false)
            {
                LogUtil.Logger.Info("AC not in, will not pop battery night charge toast");
                return;
            }
            
            //Night Charge mode need to be OFF
            var nightChargeResp = batteryMgmt.GetBatteryNightChargeMode();
            // A missing response, or any mode other than OFF, sets the never-pop flag permanently,
            // so later runs stop at the first check.
            if (nightChargeResp == null || nightChargeResp.BatteryNightChargeMode != BatteryNightChargeModeType.OFF)
            {
                RegSetNeverPopNightChargeToast(true);
                LogUtil.Logger.Info("Current BatteryNightChargeMode is not OFF, will never pop battery night charge toast");
                return;
            }
            
            //Conservation Mode cannot be ON
            var chargeModeResp = batteryMgmt.GetBatteryChargeMode();
            // Unlike the night charge case, conservation mode only skips this run, and a null
            // response does not block the toast.
            if (chargeModeResp != null && chargeModeResp.BatteryChargeMode == BatteryChargeModeType.CONSERVATION)
            {
                LogUtil.Logger.Info("Conservation mode is ON, will not pop battery night charge toast");
                return;
            }
            
            lock (gNightChargeToastLockObj)
            {
                if (RegShouldPopNightChargeToast())
                {
                    LogUtil.Logger.Info("Should pop battery night charge toast");
                    // The counter and time are updated only when queuing succeeded, so a failed or
                    // throttled pop does not use up one of the three allowed toasts.
                    if (ToastHelper.PopNightChargeToast())
                    {
                        RegUpdateNightChargeToastValues();
                    }
                }
            }
        }

        /// <summary>
        /// The never-pop flag and the counter are checked first, so the battery query runs only
        /// while the toast can still appear. Only the path with the flag unset, the counter below
        /// three and night charge mode OFF registers the schedule; every other path removes it.
        /// </summary>
        public static void UpdateNightChargeScheduleEvent()
        {
            var neverPop = RegQueryNeverPopNightChargeToast();
            if (neverPop)
            {
                RegisterUnRegisterNightChargeScheduleEvent(false);
                return;
            }
            
            lock (gNightChargeToastLockObj)
            {
                var count = RegQueryNightChargeToastCounter();
                // A null counter compares false with >=, so an unavailable key falls through to
                // the battery check.
                if (count >= NumOfMaxTimesOfNightChargeToast)
                {
                    RegisterUnRegisterNightChargeScheduleEvent(false);
                    return;
                }
            }

            // Same rule as in HandleBatteryNightChargeToast: a missing or non-OFF mode sets
            // never-pop before the schedule is removed.
            var resp = ((IBatteryManagement)IdeaNotebookAgent.GetInstance()).GetBatteryNightChargeMode();
            if (resp == null || resp.BatteryNightChargeMode != BatteryNightChargeModeType.OFF)
            {
                RegSetNeverPopNightChargeToast(true);
                RegisterUnRegisterNightChargeScheduleEvent(false);
                return;
            }
            
            RegisterUnRegisterNightChargeScheduleEvent(true);
        }

        public static int RegisterUnRegisterNightChargeScheduleEvent(bool register)
        {
            // Register and unregister build identical arguments, so the same subscription is added
            // or removed. The task name must match the one AddinEntry.OnSchedulerEvent checks.
            var subArg = new ScheduleSubArgs()
            {
                Schedules = new ScheduleSubscription[]
                {
                    new ScheduleSubscription()
                    {
                        TaskName = "NightChargeToastEvent",
                        Triggers = new ScheduleTrigger[]
                        {
                            new ScheduleTrigger()
                            {
                                // Repeats every day at 19:00 from a fixed past start, matching the
                                // beginning of the hour window in HandleBatteryNightChargeToast.
                                Type = ScheduleTypes.ON_DAYS_INTERVALS,
                                TriggerTime = new DateTime(2022, 10, 24, 19, 0, 0),
                                DaysIntervals = 1
                            }
                        }
                    }
                }
            };
            
            return register ? EventHelper.RegisterEvent(subArg) : EventHelper.UnRegisterEvent(subArg);
        }
#endregion

        /// <summary>
        /// Looks first in a data folder beside the add-in assembly, then in a per-version folder
        /// under CommonApplicationData. The second path is returned even if that file is missing
        /// too, so callers check whether it exists.
        /// </summary>
        public static string GetOfflineImagePath()
        {
            const string dataFolderName = "data";
            const string nightChargeImageName = "NightCharge.png";
            var assembly = Assembly.GetAssembly(typeof(NightChargeToastUtils));
            var assemblyPath = assembly?.Location ?? "";
            // The text after the last backslash, the assembly file name, is dropped to leave its
            // folder.
            var index = assemblyPath.LastIndexOf('\\');
            var addinFolder = (assemblyPath.Substring(0, index) ?? "") + "\\" + dataFolderName;

            var imagePath = addinFolder + "\\" + nightChargeImageName;

            if (false == System.IO.File.Exists(imagePath))
            {
                var version = assembly?.GetName()?.Version?.ToString() ?? "";
                imagePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                          "\\Evritra\\Vantage\\Addins\\" + "IdeaNotebookAddin" + "\\" +
                          version + "\\" +  dataFolderName + "\\" + nightChargeImageName;
            }

            var imageExist = System.IO.File.Exists(imagePath); 
            
            LogUtil.Logger.Info(string.Format("Image exist: [{0}]. Image path: {1}", imageExist, imagePath));
            
            return imagePath;
        }
    }
}
