/*
 * Counts how long a device has been in use after OOBE on a new enough Windows build, and raises an
 * event once that time reaches a cloud-configured quiet period. The count is stored in the
 * registry as a number of fixed intervals, so it survives restarts. The static constructor reads
 * the quiet-period length and the interval length first, and only then calls IsQuietPeriod, which
 * reads both. If that returns true, it starts a background thread that sleeps one interval at a
 * time and adds one to the count only after Windows reports OOBE complete. When the count reaches
 * QuietPeriodMinutes / OobeTimeCountIntervalMinutes, the thread fires PostOOBEQuietPeriodEndEvent
 * and stops.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Evritra.VantageService.Utilities.RegistryUtil;
using System.Threading;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Addin;
using System.Globalization;
using System.Runtime.InteropServices;

namespace GarneVel.CoreAddin.ContractHandlers.OOBEContract
{
    public static class OOBETimeCountAgent
    {
        /// <summary>
        /// The return value says whether the call itself succeeded, and the out flag says whether
        /// OOBE has finished; IsOobeComplete needs both to be true.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool OOBEComplete(out bool isOobeComplete);

        // OobeTimeCountIntervalMinutes: Determine the accuracy of OobeTimeCount
        private const int OneMinutes = 60 * 1000;
        private const string QuietPeriodMinutesKey = "QuietPeriodMinutes";
        private const string OobeTimeCountIntervalMinutesKey = "OobeTimeCountIntervalMinutes";

        private const string OobeTimeCountKey = "OobeTimeCount";
        private const string OobeTimeCountIntervalKey = "OobeTimeCountInterval";

        /// <summary>
        /// The count, the interval and the quiet period are all stored as string values under this
        /// key.
        /// </summary>
        private const string OobeTimeCountRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Evritra\\OOBE";

        private const string NewWindowsMinVersionKey = "NewWindowsMinVersion";
        private static readonly int QuietPeriodMinutes;
        private static readonly int OobeTimeCountIntervalMinutes;

        static OOBETimeCountAgent()
        {
            // These two reads must come before IsQuietPeriod, because it divides one by the other.
            // The interval must be nonzero, or the division throws.
            QuietPeriodMinutes = GetQuietPeriodMinutes();
            OobeTimeCountIntervalMinutes = GetOobeTimeCountIntervalMinutes();
            if (!IsQuietPeriod()) return;
            Thread thread = new Thread(CountOObeTimeThread)
            { Name = "OOBETimeCounter", IsBackground = true };
            thread.Start();
        }

        public static void StartCounting()
        { }

        public static bool IsQuietPeriod()
        {
            if (!IsNewWindows())
            {
                LogUtil.Logger.Error($"IsQuietPeriod: False since it is not win11 system.");
                return false;
            }

            // The stored count is in intervals, not minutes. With the defaults of 60 and 1 the
            // limit is 60 counts. With 60 and 7, integer division gives 8 counts, which is 56
            // counted minutes.
            if (GetOobeTimeCount() >= QuietPeriodMinutes / OobeTimeCountIntervalMinutes)
            {
                LogUtil.Logger.Error($"IsQuietPeriod: False since system startup more than 1 hour");
                // Sets the count to exactly the maximum, so later checks return false straight
                // away.
                CompleteCountingOobeTime();
                return false;
            }
            StartCounting();
            return true;
        }

        private static void CountOObeTimeThread()
        {
            LogUtil.Logger.Info("Enter StartCounting");
            WriteOobeTimeCountIntervalToReg();
            WriteQuietPeriodMinutesToReg();
            // The same integer division as IsQuietPeriod, so the thread and the check agree on
            // where the period ends.
            var maxCount = QuietPeriodMinutes / OobeTimeCountIntervalMinutes;
            // The count is read from the registry on every pass. A thread started after a restart
            // resumes from the stored count, and a missing value counts as 0.
            while (GetOobeTimeCount() < maxCount)
            {
                try
                {
                    // The thread sleeps before counting, so each increment stands for a full
                    // interval that has passed.
                    Thread.Sleep(OobeTimeCountIntervalMinutes * OneMinutes);
                    // Intervals spent before OOBE completes are not counted. The continue
                    // re-checks the loop condition and sleeps again.
                    if (!IsOobeComplete())
                    {
                        LogUtil.Logger.Info("Skip CountOobeTime since OOBE is not complete.");
                        continue;
                    }

                    // The event fires only when a successful write moves the count from maxCount -
                    // 1 to maxCount, so it fires once; after that the loop ends. If the write
                    // fails, the count stays the same and the next pass tries again.
                    if (IncreaseOobeTimeCount() && GetOobeTimeCount() == maxCount)
                    {
                        FireQuietPeriodEndEvent();
                    }
                }
                catch (Exception e)
                {
                    // Any failure in one pass is logged and does not stop the loop.
                    LogUtil.Logger.Warn(e.Message);
                }
            }

            LogUtil.Logger.Info("Stop count oobe time since is already outside quiet period.");
        }

        private static void FireQuietPeriodEndEvent()
        {
            LogUtil.Logger.Info("PostOOBEQuietPeriodEndEvent");
            // The payload carries the OS first-run date in culture-invariant form and the quiet
            // period length in minutes.
            EventHelper.FireCustomEvent(new Event
            {
                Name = "PostOOBEQuietPeriodEndEvent",
                EventArgs = new
                {
                    D_FirstRunDate = Device.Os.FirstRunDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                    i_QuietPeriodMinutes = QuietPeriodMinutes
                }.ToJson()
            });
        }

        /// <summary>
        /// Compares the full OS version with the minimum version from cloud settings. If the OS
        /// version does not parse, the method logs the error and returns false.
        /// </summary>
        private static bool IsNewWindows()
        {
            try
            {
                var osFullVersion = System.Version.Parse(Device.Os.OsFullVersion);
                var newWindowsVersion = GetNewWindowsMinVersion();
                LogUtil.Logger.Info($"IsNewWindows: osVer:{osFullVersion}, nextWinVer: {newWindowsVersion}");
                return osFullVersion >= newWindowsVersion;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while IsNewWindows. ErrMsg: {e.Message}");
            }
            return false;
        }
        private static bool IsOobeComplete()
        {
            bool complete;
            bool succeed = OOBEComplete(out complete);
            return succeed && complete;
        }

        /// <summary>
        /// Reads the current count, adds one and writes it back as a decimal string. Returns false
        /// if the write fails or throws.
        /// </summary>
        private static bool IncreaseOobeTimeCount()
        {
            try
            {
                var curCount = GetOobeTimeCount();
                bool succeed = new RegistryHelper().WriteValue(OobeTimeCountRegKey, OobeTimeCountKey, $"{curCount + 1}");
                LogUtil.Logger.Info($"Increase oobe time count to: {curCount + 1}. Succeed: {succeed}");
                return succeed;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while IncreaseOobeTimeCount. ErrMsg: {e.Message}");
            }
            return false;    
        }

        private static void WriteOobeTimeCountIntervalToReg()
        {
            try
            {
                bool succeed = new RegistryHelper().WriteValue(OobeTimeCountRegKey, OobeTimeCountIntervalKey, $"{OobeTimeCountIntervalMinutes}");
                LogUtil.Logger.Info($"WriteOobeTimeCountIntervalToReg succeed: {succeed}");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while WriteOobeTimeCountIntervalToReg. ErrMsg: {e.Message}");
            }
        }

        /// <summary>
        /// Falls back to 60 minutes if the cloud setting is missing or is not an integer.
        /// </summary>
        private static int GetQuietPeriodMinutes()
        {
            try
            {
                return int.Parse(AddinEnvironment.CloudSettings[QuietPeriodMinutesKey]);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while GetQuietPeriodMinutes. ErrMsg: {e.Message}");
                return 60;
            }
        }

        /// <summary>
        /// Falls back to a 1-minute interval if the cloud setting is missing or is not an integer.
        /// </summary>
        private static int GetOobeTimeCountIntervalMinutes()
        {
            try
            {
                return int.Parse(AddinEnvironment.CloudSettings[OobeTimeCountIntervalMinutesKey]);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while GetOobeTimeCountIntervalMinutes. ErrMsg: {e.Message}");
                return 1;
            }
        }

        private static void WriteQuietPeriodMinutesToReg()
        {
            try
            {
                bool succeed = new RegistryHelper().WriteValue(OobeTimeCountRegKey, QuietPeriodMinutesKey, QuietPeriodMinutes.ToString());
                LogUtil.Logger.Info($"WriteOobeTimeCountIntervalToReg succeed: {succeed}");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while WriteQuietPeriodMinutesToReg. ErrMsg: {e.Message}");
            }
        }

        /// <summary>
        /// A missing or unparseable value is logged and read as 0, which means counting starts from
        /// the beginning.
        /// </summary>
        private static int GetOobeTimeCount()
        {
            try
            {
                return int.Parse(new RegistryHelper().QueryValue(OobeTimeCountRegKey,
                    OobeTimeCountKey, true));
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while GetOobeTimeCount. ErrMsg: {e.Message}");
                return 0;
            }
        }

        /// <summary>
        /// If the cloud setting is missing or malformed, falls back to the version on the last
        /// line.
        /// </summary>
        private static Version GetNewWindowsMinVersion()
        {
            try
            {
                return Version.Parse(AddinEnvironment.CloudSettings[NewWindowsMinVersionKey]);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while GetNewWindowsMinVersion. ErrMsg: {e.Message}");
            }
            return Version.Parse("10.0.21000.0000");
        }

        /// <summary>
        /// Also writes the interval and the quiet period, so the registry shows the settings that
        /// produced the final count.
        /// </summary>
        private static void CompleteCountingOobeTime()
        {
            try
            {
                WriteOobeTimeCountIntervalToReg();
                WriteQuietPeriodMinutesToReg();
                new RegistryHelper().WriteValue(OobeTimeCountRegKey, OobeTimeCountKey, $"{QuietPeriodMinutes / OobeTimeCountIntervalMinutes}");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Exception while CompleteCountingOobeTime. ErrMsg: {e.Message}");
            }
        }
    }

}
