/*
 * Decides whether to show the camera-cover toast and records the outcome in the current user's
 * registry. PopupToast runs OnPopupToast on a worker task under a lock and waits for it.
 * OnPopupToast passes a daily limit, a hypothesis check, an install check and a quiet-time check
 * before it queues the message. Display state lives under one registry key as a DisplayInfo string
 * of the form count|timestamp plus a NotShowAgain DWORD; GetDisplayInfo reads it and
 * SetDisplayInfo writes it. ReceiveToastCallback handles the user's response and may turn the
 * toast off for good, and each shown toast or recognised response is logged through
 * SendMetricsData.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using SmartInteractAddin.PayloadTypes.Toast;
using Evritra.VantageService.Utilities.LogUtil;
using SmartInteractAddin.ContractHandlers;

namespace SmartInteractAddin.Toast
{
    /// <summary>
    /// Toast function: IrCamera cover/close
    /// </summary>
    public class CameraCoverToast
    {
        // 利用静态变量来存储【事例】
        private static CameraCoverToast gInstance = null;
        /// <summary>
        /// Guards creation of the single instance, so concurrent first calls to Instance() all get
        /// the same object.
        /// </summary>
        private static readonly object gLockInstance = new object();

        public static CameraCoverToast Instance()
        {
            lock (gLockInstance)
            {
                if (gInstance == null)
                {
                    gInstance = new CameraCoverToast();
                }
                return gInstance;
            }
        }

        /// <summary>
        /// The private constructor forces callers to go through Instance().
        /// </summary>
        private CameraCoverToast() { }

        /// <summary>
        /// Upper bound on shows per calendar day. IsValidTimeToShowToast allows a show while
        /// today's count is below it, so counts 0, 1 and 2 pass and 3 stops. GetDisplayInfo reads
        /// the count from one character, so it has to stay below 10.
        /// </summary>
        private const int MAX_TIMES_PER_DAY = 3;
        /// <summary>
        /// Serializes OnPopupToast runs, so two callers cannot read the same count and both show
        /// the toast.
        /// </summary>
        private object gLock = new object();

        public void PopupToast()
        {
            try
            {
                Logger.Info("CCToast: try to show toast");
                // Wait() blocks the caller until the check-and-show finishes, and an exception
                // thrown inside the task is caught below.
                Task.Run(() => { lock (gLock) OnPopupToast(); }).Wait();
            }
            catch (Exception e)
            {
                Logger.Error("CCToast: show toast failed! " + e.Message);
            }
        }

        /// <summary>
        /// reset cc toast info
        /// </summary>
        public void Reset()
        {
            Logger.Info("CCToast: reset toast info");
            // Writes count 0 with the current time and also clears NotShowAgain, so an earlier
            // opt-out by the user is undone as well.
            SetDisplayInfo(0);
        }

        /// <summary>
        /// refresh toast display info
        /// </summary>
        /// <param name="strMsgId"></param>
        /// <param name="strArguments"></param>
        public void ReceiveToastCallback(string strMsgId, string strArguments)
        {
            try
            {
                // Null arguments become the text "null", so the lower-casing and logging in
                // OnReceiveToastCallback don't throw. A "null" id never equals the message id, so
                // such a callback is ignored.
                OnReceiveToastCallback(strMsgId ?? "null", strArguments ?? "null");
            }
            catch (Exception e)
            {
                Logger.Error("Receive message exception: " + e.Message);
            }
        }

        /// <summary>
        /// Pop up Toast
        /// </summary>
        private void OnPopupToast()
        {
            // IsValidTimeToShowToast fills this with today's count; it is used for the log and to
            // compute the next stored count.
            int toastDisplayTimes = 0;

            // The registry-based limit is checked before the RPC-based checks, and any failing
            // check returns without changing DisplayInfo.
            if (!IsValidTimeToShowToast(ref toastDisplayTimes))
            {
                Logger.Info($"CCToast: invalid time to show toast. Times={toastDisplayTimes}");
                return;
            }

            if (!IsHypothesisSupport())
            {
                Logger.Info("CCToast: not support in hypothesis");
                return;
            }

            if (!CommonToastFunc.IsVantageInstalled())
            {
                Logger.Info("CCToast: no vantage installed");
                return;
            }

            // IsQuietTimeFinished may write its own QuietTimeFinished value under the same
            // registry key.
            if (!IsQuietTimeFinished())
            {
                Logger.Info("CCToast: do not show toast during OOBE quiet time");
                return;
            }

            if (ShowToastMessage())
            {
                // Only a successful queue raises the count. Example: 2 stored today becomes 3, and
                // IsValidTimeToShowToast then refuses until the date changes. The new timestamp is
                // the current time, so the count resets at local midnight.
                SetDisplayInfo(toastDisplayTimes + 1);
                SendMetricsData(Constants.ToastSendMessageTrigger);
                Logger.Info("CCToast: show toast successful!!!");
            }
            else
            {
                Logger.Info("CCToast: failed to show toast");
            }
        }

        private bool IsHypothesisSupport()
        {
            // The hypothesis variable name is wrapped as a JSON object {"var": ...} for the device
            // filter to evaluate.
            var payload = $"{{\"var\":\"HypothesisGroups.CameraCoverToastMessage\"}}";
            return CommonToastFunc.IsHypothesisSupportFeature(payload);
        }

        private bool IsQuietTimeFinished()
        {
            var regPath = Constants.CameraCoverToastRegKey;
            return CommonToastFunc.IsQuietTimeFinished(regPath);
        }

        /// <summary>
        /// If should show Toast this time
        /// </summary>
        /// <param name="nTodayDisplayTimes"></param>
        /// <returns></returns>
        private bool IsValidTimeToShowToast(ref int nTodayDisplayTimes)
        {
            bool bIsNotShowAgain = false;

            // Returns false after an opt-out or once today's count has reached MAX_TIMES_PER_DAY;
            // the count comes back as 0 when the stored date is not today.
            GetDisplayInfo(ref bIsNotShowAgain, ref nTodayDisplayTimes);
            if (bIsNotShowAgain)
            {
                Logger.Info("CCToast: the toast will NOT show anymore because of user selection!");
                return false;
            }

            // Example: a count of 2 gives 2 < 3, so true; a count of 3 gives false.
            int nTodayMaxTimes = Convert.ToInt32(MAX_TIMES_PER_DAY);
            return nTodayDisplayTimes < nTodayMaxTimes;
        }

        /// <summary>
        /// Get user selection information about the Toast
        /// </summary>
        /// <param name="bIsNotShowAgain">if user select "Don't remind again"</param>
        /// <param name="nTodayDisplayTimes">Display time of Toast today</param>
        /// <returns></returns>
        private int GetDisplayInfo(ref bool bIsNotShowAgain, ref int nTodayDisplayTimes)
        {
            // Both refs are reset to false and 0 first, so a missing key or empty value leaves
            // those defaults. On an exception the method returns 0, and the refs keep whatever was
            // set before the failure.
            try
            {
                bIsNotShowAgain = false;
                nTodayDisplayTimes = 0;
                string strLastDisplayTime = string.Empty;

                using (var registryKey = Registry.CurrentUser.OpenSubKey(Constants.CameraCoverToastRegKey))
                {
                    if (registryKey != null)
                    {
                        // The cast expects a DWORD, which is how SetDisplayInfo writes this value.
                        // A missing value defaults to 0, meaning the user has not opted out.
                        bIsNotShowAgain = (int)registryKey.GetValue(Constants.ToastNotShowAgainButton, 0) == 1;

                        if (!bIsNotShowAgain)
                        {
                            // The stored form is "count|timestamp", for example "2|" followed by a
                            // time in the pattern yyyy-MM-ddTHH:mm:ss.
                            string strDisplayInfo = (string)registryKey.GetValue(Constants.CameraCoverToastDisplayInfo, "");
                            if (!string.IsNullOrWhiteSpace(strDisplayInfo))
                            {
                                Logger.Info($"Last display info: {strDisplayInfo}");
                                // A length above 2 makes sure there is a count digit, the
                                // separator and at least one time character.
                                if (strDisplayInfo.Length > 2)
                                {
                                    // Only the first character is the count, and Substring(2, …)
                                    // skips that digit and the '|' separator. This layout works
                                    // only while counts are single digits.
                                    nTodayDisplayTimes = Convert.ToInt32(strDisplayInfo.Substring(0, 1));
                                    strLastDisplayTime = strDisplayInfo.Substring(2, strDisplayInfo.Length - 2);

                                    // A count from an earlier day is dropped, which makes the
                                    // limit a per-calendar-day limit.
                                    if (!IsTimeOfToday(strLastDisplayTime))
                                    {
                                        nTodayDisplayTimes = 0;
                                    }
                                }
                            }
                        }

                        registryKey.Close();
                    }
                }

                return nTodayDisplayTimes;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Save the display information of Toast to registry
        /// </summary>
        /// <param name="nDisplayTimes">Times of display</param>
        /// <param name="bIsNotShowAgain">If don't show toast anymore</param>
        /// <returns></returns>
        private bool SetDisplayInfo(int nDisplayTimes, bool bIsNotShowAgain = false)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first write also works on a
                // profile where the key does not exist yet.
                using (var registryKey = Registry.CurrentUser.CreateSubKey(Constants.CameraCoverToastRegKey))
                {
                    if (registryKey != null)
                    {
                        // The timestamp is local time in the pattern yyyy-MM-ddTHH:mm:ss, which
                        // IsTimeOfToday parses back to compare calendar dates.
                        string strTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                        string strDisplayInfo = $"{nDisplayTimes}|{strTime}";
                        registryKey.SetValue(Constants.CameraCoverToastDisplayInfo, strDisplayInfo);
                        // NotShowAgain is rewritten on every call, so any write made without the
                        // flag clears an earlier opt-out.
                        registryKey.SetValue(Constants.ToastNotShowAgainButton, bIsNotShowAgain ? 1 : 0, RegistryValueKind.DWord);
                        registryKey.Close();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returns false when the key cannot be opened or a write throws; the shown callers
            // ignore the result.
            return false;
        }

        /// <summary>
        /// Judge if it's the same day
        /// </summary>
        /// <param name="strTime"></param>
        /// <returns></returns>
        private bool IsTimeOfToday(string strTime)
        {
            bool bIsTimeOfToday = false;
            if (!string.IsNullOrWhiteSpace(strTime))
            {
                // If parsing fails, ParseDateTime is DateTime.MinValue, whose date never matches
                // today. An unreadable timestamp therefore counts as another day, and the count
                // resets to 0.
                DateTime.TryParse(strTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime ParseDateTime);
                bIsTimeOfToday = DateTime.Now.Date == ParseDateTime.Date;
            }

            return bIsTimeOfToday;
        }

        private bool ShowToastMessage()
        {
            try
            {
                using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(300)))
                {
                    // Queues the message identified by CameraCoverMessageId, with null as the
                    // second argument and a package family name as the third. The returned bool
                    // decides whether the display count is raised.
                    var ret = MessagingHelper.QueueMessage(Constants.CameraCoverMessageId, null, "E046963F.EvritraCompanion_k1h2ywk1493x8");
                    Logger.Info($"Show message result = [{ret}]");
                    return ret;
                }
            }
            catch (Exception e)
            {
                Logger.Error("ShowToastMessage exception: " + e.Message);
                return false;
            }
        }

        private bool OnReceiveToastCallback(string strMsgId, string strArguments)
        {
            // Lower-cased once here, and IsContains lower-cases both sides again, so the
            // mixed-case button constants still match.
            strArguments = strArguments.ToLower();
            Logger.Info("Receive message info: id = [" + strMsgId + "], arg = [" + strArguments + "]");

            // Callbacks for any other message id return false and record nothing.
            if (!CommonToastFunc.IsEquals(strMsgId, Constants.CameraCoverMessageId))
            {
                return false;
            }

            // Order matters when the arguments contain several markers: NotShowAgain wins over
            // Dismiss, and Dismiss wins over choice=content.
            if (CommonToastFunc.IsContains(strArguments, Constants.ToastNotShowAgainButton))
            {
                // Stores count 0 with the opt-out flag set. From then on IsValidTimeToShowToast
                // returns false until Reset clears the flag.
                SetDisplayInfo(0, true);
                SendMetricsData(Constants.ToastNotShowAgainButton);
            }
            else if (CommonToastFunc.IsContains(strArguments, Constants.ToastDismissButton))
            {
                SendMetricsData(Constants.ToastDismissButton);
            }
            else if (CommonToastFunc.IsContains(strArguments, Constants.ToastChoiceContent))
            {
                SendMetricsData(Constants.ToastChoiceContent);
            }
            // Returns true for any callback with the matching id, even when none of the known
            // markers was found.
            return true;
        }

        private void SendMetricsData(string strActionParam)
        {
            object data = new { ToastName = Constants.CameraCoverToastName, MsgId = Constants.CameraCoverMessageId, Action = strActionParam };
            // Because of the null-conditional call, nothing is logged and no error is raised when
            // EventLogger.Instance is null.
            EventLogger.Instance?.Log("ToastMessage", data);
        }
    }
}
