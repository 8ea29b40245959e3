/*
 * Decides whether this user should report a launch event, and reports it at most once per time
 * window. SendAddinLaunchEvent reads a sampling rule from a hypothesis setting and loads the last
 * report time and a stored device id from per-user settings. It logs the event and records the
 * current time only when both NeedUpdateByTime and NeedUpdateByRatio pass. GetUuid creates and
 * saves the id on first use, so later launches reuse it. Exceptions are caught and logged, so a
 * failure only skips the report.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;

namespace RenveVel.Services
{
    public class AddinLaunchEventAgent
    {
        /// <summary>
        /// Per-user setting key for the time of the last reported launch, written in the sortable
        /// "s" pattern.
        /// </summary>
        private static string LastAddinLaunchEventTime = "LastAddinLaunchEventTime";
        private static string HypothesisSettingKey = "SecurityAddinLaunchEvent";

        public static void SendAddinLaunchEvent()
        {
            try
            {
                int rateNumerator, rateDenominator, expiredMinutes;
                // Nothing happens without a hypothesis setting. A malformed one still returns true
                // but leaves both rates at 0, which NeedUpdateByRatio rejects.
                if (ParseHypothesisSetting(out rateNumerator, out rateDenominator, out expiredMinutes))
                {
                    string lastRecordTimestamp = string.Empty;
                    try
                    {
                        lastRecordTimestamp = AddinSetting.CurrentUser.Read(LastAddinLaunchEventTime);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Warn(ex.Message);
                    }
                    string uuid = GetUuid();
                    LogUtil.Logger.Info($"Uuid is:{uuid}");
                    LogUtil.Logger.Info($"SampleRate is:{rateNumerator}/{rateDenominator}, ExpiredMinutes is:{expiredMinutes}");
                    LogUtil.Logger.Info("Get last AddinLaunch event time is:" + lastRecordTimestamp);

                    // The GUID hash depends only on the id value, so a device keeps the same
                    // selection across launches.
                    int hashCode = Guid.Parse(uuid).GetHashCode();
                    if (!string.IsNullOrEmpty(uuid) && NeedUpdateByTime(expiredMinutes, lastRecordTimestamp) && NeedUpdateByRatio(rateNumerator, rateDenominator, hashCode))
                    {
                        var userEvent = EventFactory.CreateTaskNameEvent(EventFactory.Constants.TaskNameValues.AddinLaunch);
                        EventLogger.Instance.LogEnforcedFullPackageEvent(userEvent);
                        // The time is stored only after a report, so skipped launches don't move
                        // the window forward.
                        AddinSetting.CurrentUser.Write(LastAddinLaunchEventTime, DateTime.Now.ToString("s"));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Got exception:" + ex.Message);
            }
        }

        private static string GetUuid()
        {
            string vantageUuidKey = "OnlineConfig_Uuid";
            string uuid = string.Empty;
            try
            {
                uuid = AddinSetting.CurrentUser.Read(vantageUuidKey);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
            // A missing id is replaced by a new 32-digit GUID (format "N") and saved, so the next
            // call returns the same one.
            if (string.IsNullOrEmpty(uuid))
            {
                uuid = Guid.NewGuid().ToString("N");
                AddinSetting.CurrentUser.Write(vantageUuidKey, uuid);
            }
            return uuid;
        }

        private static bool ParseHypothesisSetting(out int rateNumerator, out int rateDenominator, out int expiredMinutes)
        {
            bool ret = false;
            rateNumerator = 0;
            rateDenominator = 0;
            // The 1440-minute default stays when the setting doesn't split into exactly three
            // parts.
            expiredMinutes = 1 * 24 * 60;
            string hypothesisSetting = HyperthesisHelper.GetHypothesisSetting(HypothesisSettingKey);
            if (!string.IsNullOrEmpty(hypothesisSetting))
            {
                ret = true;
                LogUtil.Logger.Info($"Get hypothesis setting for Addin launch event:{hypothesisSetting}");
                string[] splitStrings = hypothesisSetting.Split(new char[] { '_' });
                if (splitStrings != null && splitStrings.Length == 3)
                {
                    rateNumerator = int.TryParse(splitStrings[0], out int temp) ? temp : 0;
                    rateDenominator = int.TryParse(splitStrings[1], out temp) ? temp : 0;
                    // The third segment loses its last character and the rest is read as hours, so
                    // "12" plus one trailing character gives 720 minutes. An unreadable number
                    // falls back to 24 hours.
                    expiredMinutes = (int.TryParse(splitStrings[2].Substring(0, splitStrings[2].Length - 1), out temp) ? temp : 24) * 60;
                }
            }
            return ret;
        }
        
        private static bool NeedUpdateByRatio(int rateNumerator, int rateDenominator, int hashCode)
        {
            bool ret = false;
            if (rateNumerator > 0 && rateDenominator > 0 && rateDenominator >= rateNumerator)
            {
                // Selects about rateNumerator out of every rateDenominator devices. With 1/10,
                // hash 40 gives 40 % 10 + 1 = 1 <= 1 and is selected, while hash -37 gives 7 + 1 =
                // 8 and is not. Math.Abs throws OverflowException for int.MinValue, and the
                // caller's catch logs it.
                if (Math.Abs(hashCode) % rateDenominator + 1 <= rateNumerator)
                {
                    LogUtil.Logger.Info("Device is selected.");
                    ret = true;
                }
                else
                {
                    LogUtil.Logger.Info("Device not selected.");
                }
            }
            return ret;
        }

        private static bool NeedUpdateByTime(int expiredMinutes, string lastRecordTimestamp)
        {
            bool ret = true;
            // A zero window reports on every launch. An empty last time also keeps the default
            // true.
            if (expiredMinutes == 0)
            {
                ret = true;
            }
            else if (!string.IsNullOrEmpty(lastRecordTimestamp))
            {
                DateTime dtNow = DateTime.Now;
                // Blocked while the last time plus the window is still ahead: a report at 10:00
                // with 1440 minutes blocks until 10:00 the next day. An unparsable stored time
                // throws into the caller's catch.
                if (DateTime.Parse(lastRecordTimestamp) + new TimeSpan(0, 0, expiredMinutes, 0) > dtNow)
                {
                    LogUtil.Logger.Info("Last sending not expired.");
                    ret = false;
                }
            }
            return ret;
        }
    }
}
