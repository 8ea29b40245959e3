/*
 * Decides when to show Wi-Fi security notifications and keeps two persisted logs through the user
 * data agent: a per-SSID message history of popups shown, and a network history of connections
 * with start, stop, assessment and promote times. The three level methods load the message
 * history, normalize it with TrimMessageHistory, add a record numbered 1 or 2, save, pop up, and
 * then store the SSID and level that the one-shot re-popup timer handler reads. NetworkConnected,
 * NetworkDisconnected and NetworkAssessmentUpdated load, edit, trim and save the network history
 * under one lock. A newly added history entry starts a background thread that waits for internet
 * access and may show a promote toast once per hashed SSID. That thread is aborted by any
 * disconnect, any assessment update, a newer poll start, or CloseThread.
 */
using Evritra.VantageService.Utilities;
using RenveVel.Model;
using RenveVel.Model.MessageHistory;
using RenveVel.Model.NetworkHistory;
using RenveVel.PayloadTypes;
using RenveVel.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using Network = RenveVel.Model.NetworkHistory.Network;
using MessageNetwork = RenveVel.Model.MessageHistory.Network;
using NetworkHistory = RenveVel.Model.NetworkHistory.NetworkHistory;

namespace RenveVel.Services
{
    /// <summary>
    /// Keeps no notification state of its own beyond the last SSID and level, the re-popup timer
    /// and the polling thread; histories and session state are reread from the user data agent on
    /// each call, so an edit made in one call is seen by the next only after it is saved.
    /// </summary>
    public class NotificationAndUserDataManager : INotificationAndUserDataManager
    {
        /// <summary>
        /// Source and sink of both histories, the session state and the promote toast state;
        /// methods reread from it rather than caching anything.
        /// </summary>
        private IUserDataAgent _userDataAgent;
        /// <summary>
        /// Shows the popups; the history-driven ones are shown only after the matching history
        /// change has been saved.
        /// </summary>
        private INotificationAgent _notificationAgent;
        /// <summary>
        /// One-shot timer whose Elapsed handler pops the notification for _ssid and _level again;
        /// several methods stop it when the user leaves that network or protection turns off.
        /// </summary>
        private System.Timers.Timer _secondaryNotificationTimer;
        /// <summary>
        /// SSID and level last reported through GreenNetworkConnected, YellowNetworkConnected or
        /// RedNetworkConnected; read by the timer handler and by the stop checks in
        /// NetworkConnected and NetworkDisconnected.
        /// </summary>
        private string _ssid;
        private AssessmentLevel _level;
        /// <summary>
        /// Taken only when _ssid and _level are written, so the pair changes together; readers in
        /// this class read them without it.
        /// </summary>
        private object _lockObjOfSsidAndLevel = new object();
        private object _lockObjOfUserDataAgent = new object(); //Lock before read/write user data double file
        /// <summary>
        /// Polling thread started by NetworkConnected for a newly added history entry; at most one
        /// is referenced here, since every start or stop first aborts the previous one under
        /// _internetCheckThreadlock.
        /// </summary>
        private Thread _internetCheckThread;
        private readonly object _internetCheckThreadlock = new object();

        /// <summary>
        /// Lazily created singleton shared by all callers of Instance.
        /// </summary>
        private static INotificationAndUserDataManager gNotificationAndUserDataManager = null;
        private static object gLockObj = new object();
        public static INotificationAndUserDataManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two racing threads from both constructing one.
                if (gNotificationAndUserDataManager == null)
                {
                    lock (gLockObj)
                    {
                        if (gNotificationAndUserDataManager == null)
                        {
                            gNotificationAndUserDataManager = new NotificationAndUserDataManager(UserDataAgent.Instance, new NotificationAgent());
                        }
                    }
                }

                return gNotificationAndUserDataManager;
            }
        }
        /// <summary>
        /// Asked by the polling thread right before the promote toast; with no handler attached the
        /// toast is shown, and with several handlers only the value returned by the last one
        /// counts, as with any multicast Func.
        /// </summary>
        public event Func<bool> NeedToPopupPromote2Toast;

		#region Service module logical
        private NotificationAndUserDataManager(IUserDataAgent userDataAgent, INotificationAgent notificationAgent)
        {
            _userDataAgent = userDataAgent;
            _notificationAgent = notificationAgent;
            // AutoReset false makes the timer fire once per Start; no interval is set here.
            _secondaryNotificationTimer = new System.Timers.Timer() { AutoReset = false };
            _secondaryNotificationTimer.Elapsed += SecondaryNotificationTimer_Elapsed;
        }

        /// <summary>
        /// Compares the saved previous session state with the new one and reacts only to a change
        /// away from fully active protection; the new state is saved at the end either way, so the
        /// next call compares against it.
        /// </summary>
        public void SessionStateChanged(SessionState newState)
        {
            SessionState oldState = _userDataAgent.GetLastSessionState();
            LogUtil.Logger.Info($"Old state: UserPreference={oldState.UserPreference} SystemPolicy={oldState.SystemPolicy} IsSupport={oldState.IsSupported} IsEnable={oldState.IsEnabled} " +
                                                $"RequireLocationPermission={oldState.RequireLocationPermission}; " +
                                                $"New state: UserPreference={newState.UserPreference} SystemPolicy={newState.SystemPolicy} IsSupport={newState.IsSupported} IsEnable={newState.IsEnabled} " +
                                                $"RequireLocationPermission={newState.RequireLocationPermission}");
            // The old state counts as active only when every flag has a value, the first four are
            // true and RequireLocationPermission is false; a null in any flag skips both reactions
            // below. Example: an old IsEnabled of null means no timer stop and no alert.
            if (oldState.UserPreference.HasValue && oldState.UserPreference.Value && oldState.SystemPolicy.HasValue && oldState.SystemPolicy.Value &&
                oldState.IsSupported.HasValue && oldState.IsSupported.Value &&
                oldState.IsEnabled.HasValue && oldState.IsEnabled.Value &&
                oldState.RequireLocationPermission.HasValue && !oldState.RequireLocationPermission.Value)
            {
                // GetValueOrDefault turns a null into false, so a missing flag in the new state
                // also counts as protection being off and stops a pending re-popup.
                if (!newState.UserPreference.GetValueOrDefault() || !newState.SystemPolicy.GetValueOrDefault() ||
                              !newState.IsSupported.GetValueOrDefault() ||
                              !newState.IsEnabled.GetValueOrDefault() ||
                              newState.RequireLocationPermission.GetValueOrDefault())
                {
                    if (_secondaryNotificationTimer.Enabled)
                    {
                        LogUtil.Logger.Info($"Stop {_level} message re-popup timer for network {_ssid} since wifi security is off now");
                        _secondaryNotificationTimer.Stop();
                    }
                }
                // The turned-off alert needs explicit values: policy allows, support is present
                // and no location permission is needed, so the change comes from the user
                // preference or the enabled flag. Example: new UserPreference false with the other
                // three true gives the alert; UserPreference null and IsEnabled null give none,
                // even though the timer was stopped above.
                if (newState.SystemPolicy.HasValue && newState.SystemPolicy.Value &&
                    newState.IsSupported.HasValue && newState.IsSupported.Value &&
                    newState.RequireLocationPermission.HasValue && !newState.RequireLocationPermission.GetValueOrDefault())
                {
                    if ((newState.UserPreference.HasValue && !newState.UserPreference.Value) ||
                        (newState.IsEnabled.HasValue && !newState.IsEnabled.Value))
                    {
                        // The alert is further limited to systems where this installation check
                        // passes.
                        if (VantageInstallationChecker.IsVantageInstalled())
                        {
                            _notificationAgent.PopupTurnedOffAlertNotification();
                        }
                    }
                }
            }
            _userDataAgent.SaveSessionState(newState);
        }
        
        /// <summary>
        /// Shows the green popup only the first time an SSID is seen as green: a green record
        /// numbered 1 is added on first connect and, since the trim keeps exactly one such record,
        /// later connects find it and stay silent. It also ends any pending re-popup and makes this
        /// SSID and green the current pair.
        /// </summary>
        public void GreenNetworkConnected(string ssid)
        {
            LogUtil.Logger.Info("Green network " + ssid + " connected");
            bool messageHistoryChanged = false;
            bool needPopup = false;
            
            MessageHistory messageHistory = _userDataAgent.GetMessageHistory();

            // The trim may merge or delete entries even when no new record is added; the flag
            // makes sure that normalized history gets saved too.
            if (TrimMessageHistory(messageHistory))
            {
                messageHistoryChanged = true;
            }
            
            MessageNetwork network = messageHistory.Networks.FirstOrDefault(x => x.Ssid == ssid);
            // Any green record for the SSID, whatever its number or action, suppresses the popup.
            if (network == null || !network.Records.Any(x => x.Level == AssessmentLevel.Green))
            {
                LogUtil.Logger.Info("No green message record for " + ssid);
                if (network != null)
                {
                    network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Green, No = 1, Date = DateTime.Now, Action = null });
                } else
                {
                    MessageNetwork newNetwork = new MessageNetwork() { Ssid = ssid };
                    newNetwork.Records.Add(new MessageRecord() { Level = AssessmentLevel.Green, No = 1, Date = DateTime.Now, Action = null });
                    messageHistory.Networks.Add(newNetwork);
                }
                messageHistoryChanged = true;
                needPopup = true;
            }
            else
            {
                MessageRecord record = network.Records.FirstOrDefault(x => x.Level == AssessmentLevel.Green);
                LogUtil.Logger.Info($"Have green message record for {ssid}, popuped on {record.Date}");
            }
            
            // The history is saved before the popup, so the record is already stored if the popup
            // call throws.
            if (messageHistoryChanged)
            {
                _userDataAgent.SaveMessageHistory(messageHistory);
            }

            if (needPopup)
            {
                _notificationAgent.PopupGreenNetworkConnected(ssid);
            }

            // Unlike the yellow and red paths, connecting to a green network stops a running
            // re-popup timer whatever SSID it was armed for.
            if (_secondaryNotificationTimer.Enabled)
            {
                LogUtil.Logger.Info($"Stop {_level} message re-popup timer for network {_ssid} since user connected to a new GREEN network {ssid}");
                _secondaryNotificationTimer.Stop();
            }

            lock (_lockObjOfSsidAndLevel)
            {
                _ssid = ssid;
                _level = AssessmentLevel.Green;
            }
        }

        /// <summary>
        /// Allows at most two yellow popups per SSID: the first connect adds record No 1 and pops
        /// up, the next adds No 2 and pops up, and later connects are silent; an Ignore on the
        /// first popup cancels the second. Example: connect, user dismisses with no action, connect
        /// again gives No 2 and a second popup, and a third connect finds No 2 and shows nothing.
        /// </summary>
        public void YellowNetworkConnected(string ssid)
        {
            LogUtil.Logger.Info("Yellow network " + ssid + " connected");
            bool messageHistoryChanged = false;
            bool needPopup = false;
            bool messageExist = false;

            MessageHistory messageHistory = _userDataAgent.GetMessageHistory();

            if (TrimMessageHistory(messageHistory))
            {
                messageHistoryChanged = true;
            }

            MessageNetwork network = messageHistory.Networks.FirstOrDefault(x => x.Ssid == ssid);
            if (network != null)
            {
                // Only yellow records matter here; green or red records for the same SSID leave
                // messageExist false.
                messageExist = network.Records.Any(x => x.Level == AssessmentLevel.Yellow);
            }

            if (!messageExist)
            {
                LogUtil.Logger.Info("No yellow message record for " + ssid);
                if (network != null)
                {
                    network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Yellow, No = 1, Date = DateTime.Now, Action = null });
                }
                else
                {
                    MessageNetwork newNetwork = new MessageNetwork() { Ssid = ssid };
                    newNetwork.Records.Add(new MessageRecord() { Level = AssessmentLevel.Yellow, No = 1, Date = DateTime.Now, Action = null });
                    messageHistory.Networks.Add(newNetwork);
                }
                messageHistoryChanged = true;
                needPopup = true;
            }
            else
            {
                // The second-popup quota counts as used when a No 2 record exists or the No 1
                // record carries Ignore.
                MessageRecord record = network.Records.FirstOrDefault(x => x.Level == AssessmentLevel.Yellow && (x.No == 2 || (x.No == 1 && x.Action == MessageAction.Ignore)));
                if (record != null)
                {
                    LogUtil.Logger.Info($"Have yellow message record for {ssid}, popuped on {record.Date} for the second time");
                }
                else
                {
                    // Otherwise a No 1 record means one popup has been shown, so this connect gets
                    // the second one.
                    record = network.Records.FirstOrDefault(x => x.Level == AssessmentLevel.Yellow && x.No == 1);
                    if (record != null)
                    {
                        //don't check record.Action value!!! mean: Action value could be Trust、Ignore、null!!!
                        LogUtil.Logger.Info($"Have yellow message record for {ssid}, popuped one time");
                        network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Yellow, No = 2, Date=DateTime.Now });
                        messageHistoryChanged = true;
                        needPopup = true;
                    }
                    else
                    {
                        // Reached when yellow records exist but none has No 1 or 2, such as a No
                        // of 0, which the trim does not remove; the count restarts with a new No 1
                        // record.
                        LogUtil.Logger.Info($"No yellow message record for " + ssid + " have No=1 or No=2");
                        network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Yellow, No = 1, Date = DateTime.Now, Action = null });
                        messageHistoryChanged = true;
                        needPopup = true;
                    }
                }
            }
            
            if (messageHistoryChanged)
            {
                _userDataAgent.SaveMessageHistory(messageHistory);
            }

            if (needPopup)
            {
                _notificationAgent.PopupYellowNetworkConnected(ssid);
            }

            lock (_lockObjOfSsidAndLevel)
            {
                _ssid = ssid;
                _level = AssessmentLevel.Yellow;
            }
        }

        /// <summary>
        /// Same two-popup scheme as yellow, with two differences: untrusted red records expire
        /// after a full day, and any trusted red record silences the SSID. Expiry restarts the
        /// count, so an untrusted red network can pop up twice again once its old records age out.
        /// </summary>
        public void RedNetworkConnected(string ssid)
        {
            bool messageHistoryChanged = false;
            bool needPopup = false;
            bool messageExist = false;

            MessageHistory messageHistory = _userDataAgent.GetMessageHistory();

            if (TrimMessageHistory(messageHistory))
            {
                messageHistoryChanged = true;
            }

            MessageNetwork network = messageHistory.Networks.FirstOrDefault(x => x.Ssid == ssid);
            // Before counting, red records with no number are dropped, and so are untrusted red
            // records whose date is at least one whole day old; TimeSpan.Days truncates, so a
            // Cancel record 25 hours old is removed while one 23 hours old is kept. Trusted
            // records never expire this way.
            if (network != null)
            {
                //remove invalid but expire dead records
                network.Records.RemoveAll(x => (x.No == null || (x.Action != MessageAction.Trust
                  && x.Date != null && (DateTime.Now - x.Date.Value).Days >= 1)) && x.Level.Value == AssessmentLevel.Red);

                messageExist = network.Records.Any(x => x.Level == AssessmentLevel.Red);
            }

            if (!messageExist)
            {
                LogUtil.Logger.Info("No red message record for " + ssid);
                if (network != null)
                {
                    network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Red, No = 1, Date = DateTime.Now, Action = null });
                }
                else
                {
                    MessageNetwork newNetwork = new MessageNetwork() { Ssid = ssid };
                    newNetwork.Records.Add(new MessageRecord() { Level = AssessmentLevel.Red, No = 1, Date = DateTime.Now, Action = null });
                    messageHistory.Networks.Add(newNetwork);
                }
                messageHistoryChanged = true;
                needPopup = true;
            }
            else
            {
                // Because trusted records survive the expiry above, one Trust choice keeps red
                // popups off for this SSID for as long as that record stays in the history.
                if (network.Records.Any(x => x.Action == MessageAction.Trust && x.Level == AssessmentLevel.Red)) //avoid duplicated popup
                {
                    LogUtil.Logger.Info($"Have trusted red message record for {ssid}, skip popup notification");
                }
                else
                {
                    // Unlike yellow, a cancelled first popup still allows the second one; only a
                    // No 2 record ends the quota.
                    MessageRecord record = network.Records.FirstOrDefault(x => x.Level == AssessmentLevel.Red && x.No == 2);
                    if (record != null)
                    {
                        LogUtil.Logger.Info($"Have red message record for {ssid}, popuped on {record.Date} for the second time");
                    }
                    else
                    {
                        record = network.Records.FirstOrDefault(x => x.Level == AssessmentLevel.Red && x.No == 1);
                        if (record != null)
                        {
                            //don't check record.Action value!!! mean: Action value could be Trust、Cancel、null!!!
                            LogUtil.Logger.Info($"Have red message record for {ssid}, popuped one time");
                            // The second record has no action set, so the expiry above removes it
                            // a day later.
                            network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Red, No = 2, Date = DateTime.Now });
                            messageHistoryChanged = true;
                            needPopup = true;
                        }
                        else
                        {
                            // Reached when red records remain but none has No 1 or 2; the count
                            // restarts at 1.
                            LogUtil.Logger.Info("No red message record for " + ssid + " have No=1 or No=2");
                            network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Red, No = 1, Date = DateTime.Now, Action = null });
                            messageHistoryChanged = true;
                            needPopup = true;
                        }
                    }
                }
            }

            if (messageHistoryChanged)
            {
                _userDataAgent.SaveMessageHistory(messageHistory);
            }

            if (needPopup)
            {
                _notificationAgent.PopupRedNetworkConnected(ssid);
            }

            lock (_lockObjOfSsidAndLevel)
            {
                _ssid = ssid;
                _level = AssessmentLevel.Red;
            }
        }

        /// <summary>
        /// Opens a network history entry for a new connection and, when one is opened, starts the
        /// internet polling thread for it. An open entry for the same SSID that started less than
        /// five minutes ago is taken as this connection already recorded, so neither an entry nor a
        /// thread is added.
        /// </summary>
        public void NetworkConnected(string ssid, Assessment? assess, Guid interfaceId)
        {
            LogUtil.Logger.Info($"Network {ssid} connected at {DateTime.Now}");
            string id = String.Empty;

            // The read-modify-write of the network history runs under this lock, which the
            // connect, disconnect and assessment methods share, so their saves do not overwrite
            // each other.
            lock (_lockObjOfUserDataAgent)
            {
                
                NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
                // Open entries are those without a stop time; more than one can exist when
                // shutdowns skipped disconnect events.
                List<Network> existNetworks = networkHistory.Networks.FindAll(o => (o.Ssid == ssid && o.StopTime == null));
                if (existNetworks != null && existNetworks.Count > 0)
                {
                    //known issue: if customer power off fast enough, the unassessed ssid: xxxxxxxx history record will never check stoptime null
                    //And if system is shut down, we won't receive disconnect msg, but we will receive connect msg.
                    //It is possible that there is a exist NetworkHistory.Network record for the connecting nework.
                    //The exist NetworkHistory.Network record may not be setted StopTime yet.
                    //So we should process it, or there will always exist a NetworkHistory.Network record for the ssid with stoptime null in UserAssessmentHistory.json file

                    existNetworks.Sort(delegate (Network x, Network y)
                    {
                        // Ascending start time puts the newest open entry last.
                        return DateTime.Compare(x.StartTime, y.StartTime);
                    });
                    
                    // The five-minute window separates a stale entry from a current one. Example:
                    // the newest open entry started at 10:00; a connect at 10:07 adds a new entry
                    // and leaves the old one open for the trim, while a connect at 10:03 adds
                    // nothing and keeps id empty.
                    Network last = existNetworks[existNetworks.Count - 1];
                    LogUtil.Logger.Info($"Last matched open network {last.Ssid}, startTime {last.StartTime}, total matches {existNetworks.Count}");

                    // startTime is the beginning of assessment, for an connected network, anyway assessment won't cost 5 min
                    if (DateTime.Now - last.StartTime > TimeSpan.FromMinutes(5))
                    {
                        LogUtil.Logger.Info($"Last match should be a missing item during last system shutdown");
                        // The id is the first 8 hex digits of a new GUID in N format; it links the
                        // entry to the polling thread and to the promote update.
                        id = Guid.NewGuid().ToString("N").Substring(0, 8);
                        LogUtil.Logger.Info($"Add netowrk history item for {id}:{ssid} startTime{DateTime.Now}");
                        // HashedSsid lets the entry still be grouped after the trim clears its
                        // Ssid.
                        networkHistory.Networks.Add(new Network() { Id = id, Ssid = ssid, HashedSsid = HashSsid(ssid), StartTime = DateTime.Now, Assessment = assess });
                        // Trimming before every save keeps the stored history bounded.
                        TrimNetworkHistory(networkHistory);
                        _userDataAgent.SaveNetworkHistory(networkHistory);
                    }
                    else
                    {  
                        LogUtil.Logger.Info($"Network {ssid} should be already recorded after system startup");
                    }
                }
                else
                {
                    id = Guid.NewGuid().ToString("N").Substring(0, 8);
                    LogUtil.Logger.Info($"Add netowrk history item for {id}:{ssid} startTime{DateTime.Now}");
                    networkHistory.Networks.Add(new Network() { Id = id, Ssid = ssid, HashedSsid = HashSsid(ssid), StartTime = DateTime.Now, Assessment = assess });
                    TrimNetworkHistory(networkHistory);
                    _userDataAgent.SaveNetworkHistory(networkHistory);
                }
            }

            //v327 avoid popup for unfinished assesed network
            if (!string.IsNullOrEmpty(id))
            {
                // An empty id means no entry was added, so no polling starts; any previous poll is
                // aborted first, so only the newest connection can reach the promote toast.
                lock (_internetCheckThreadlock)
                {
                    if (_internetCheckThread != null && _internetCheckThread.IsAlive)
                    {
                        _internetCheckThread.Abort();
                        _internetCheckThread = null;
                    }
                    // The lambda captures the id, ssid and interfaceId of this call.
                    _internetCheckThread = new Thread(() =>
                    {
                        CheckInternetCapablityAndPromoteIfNeccessary(id, ssid, interfaceId);
                    });
                    _internetCheckThread.Start();
                }
            }

            // The running timer is stopped only for a different SSID; reconnecting to the same
            // network keeps a pending re-popup.
            if (_secondaryNotificationTimer.Enabled && _ssid != ssid)
            {
                LogUtil.Logger.Info($"Stop {_level} message re-popup timer for network {_ssid} since user connected to a new network {ssid}");
                _secondaryNotificationTimer.Stop();
            }
        }

        /// <summary>
        /// Aborts polling, stops a re-popup armed for this SSID, and closes the newest open history
        /// entry for it by setting its stop time; older open entries for the same SSID remain open
        /// until trimmed.
        /// </summary>
        public void NetworkDisconnected(string ssid)
        {
            LogUtil.Logger.Info("Network " + ssid + " disconnected");

            //v327 avoid popup for unfinished assesed network
            lock (_internetCheckThreadlock)
            {
                // The poll is aborted on any disconnect, whatever SSID it was started for.
                if (_internetCheckThread != null && _internetCheckThread.IsAlive)
                {
                    _internetCheckThread.Abort();
                    _internetCheckThread = null;
                }
            }

            if (_secondaryNotificationTimer.Enabled && _ssid == ssid)
            {
                LogUtil.Logger.Info($"Stop {_level} message re-popup timer for network {_ssid} since user disconnected from it");
                _secondaryNotificationTimer.Stop();
            }

            lock (_lockObjOfUserDataAgent)
            {
                NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
                List<Network> matches = networkHistory.Networks.FindAll(o => (o.Ssid == ssid && o.StopTime == null));
                if (matches != null && matches.Count > 0)
                {
                    matches.Sort(delegate (Network x, Network y)
                    {
                        return DateTime.Compare(x.StartTime, y.StartTime);
                    });
                    Network last = matches[matches.Count - 1];
                    last.StopTime = DateTime.Now;
                    LogUtil.Logger.Info($"Last matched open network {last.Ssid}, startTime {last.StartTime}, and set the stopTime to {last.StopTime}, total matches {matches.Count}");
                }
                // Trim and save run even when no open entry matched, so every disconnect also
                // prunes the history.
                TrimNetworkHistory(networkHistory);
                _userDataAgent.SaveNetworkHistory(networkHistory);
            }
        }

        /// <summary>
        /// Stores the assessment result and explanations on the newest open entry for the SSID.
        /// Aborting the poll first means a network whose assessment arrives in time gets no promote
        /// toast from that thread; UpdateNetworkHistoryPromoteInfoAcoordingly also rejects any
        /// hashed SSID that already has an assessed entry.
        /// </summary>
        public void NetworkAssessmentUpdated(string ssid, Assessment? assessment, List<Explanation> explanations)
        {
            LogUtil.Logger.Info("Network " + ssid + " asessment updated");

            //v327 avoid popup for unfinished assesed network
            lock (_internetCheckThreadlock)
            {
                if (_internetCheckThread != null && _internetCheckThread.IsAlive)
                {
                    _internetCheckThread.Abort();
                    _internetCheckThread = null;
                }
            }

            lock (_lockObjOfUserDataAgent)
            {
                NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
                List<Network> matches = networkHistory.Networks.FindAll(o => (o.Ssid == ssid && o.StopTime == null));
                if (matches != null && matches.Count > 0)
                {
                    matches.Sort(delegate (Network x, Network y)
                    {
                        return DateTime.Compare(x.StartTime, y.StartTime);
                    });
                    Network last = matches[matches.Count - 1];
                    LogUtil.Logger.Info($"Updating Explanations and Assessment for match {last.Id}:{last.Ssid} startTime:{last.StartTime}");
                    last.Explanations = explanations;
                    last.Assessment = assessment;
                }
                else
                {
                    // With no open entry the update is dropped, but trim and save still run.
                    LogUtil.Logger.Error("Don't find a exist history record for network " + ssid);
                }
                TrimNetworkHistory(networkHistory);
                _userDataAgent.SaveNetworkHistory(networkHistory);
            }
        }
        #endregion

        #region Api handler
        /// <summary>
        /// Returns history entries newest first, filtered by age or by count. Entries without an
        /// SSID are left out, which includes entries the trim has stripped down to their hash.
        /// </summary>
        public List<Network> GetNetworkHistory(NetworkHistoryFilter filter)
        {
            List<Network> ret = new List<Network>();
 
            NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
            if (networkHistory != null && networkHistory.Networks != null && networkHistory.Networks.Count > 0)
            {
                List<Network> validNetworks = networkHistory.Networks.FindAll(o => !string.IsNullOrEmpty(o.Ssid));

                validNetworks.Sort(delegate (Network x, Network y)
                {
                    return DateTime.Compare(x.StartTime, y.StartTime);
                });
                int count = validNetworks.Count;
                //filter from the last element, since it is sorted by startTime from minor to biger
                switch(filter.PeriodType)
                {
                    // Days mode walks from the newest entry and stops at the first entry passing
                    // the assessed filter that started more than PeriodNumber days ago; unassessed
                    // entries skipped by the filter never end the walk.
                    case PeriodType.Days:
                        for (int i = 0; i < count; i++)
                        {
                            if (!filter.OnlyIncludeAssessed || validNetworks[count - i - 1].Assessment != null)
                            {
                                Network network = validNetworks[count - i - 1];
                                // PeriodNumber is clamped to the TimeSpan range so FromDays cannot
                                // overflow. Example: a PeriodNumber of 7 keeps entries started
                                // within the last 7 days.
                                TimeSpan timeSpanRange = (filter.PeriodNumber < TimeSpan.MinValue.TotalDays) ? TimeSpan.MinValue :
                                                         (filter.PeriodNumber > TimeSpan.MaxValue.TotalDays) ? TimeSpan.MaxValue : TimeSpan.FromDays(filter.PeriodNumber);
                                if ((DateTime.Now - network.StartTime) > timeSpanRange)
                                {
                                    break;
                                }
                                // With RemoveDuplicate only the newest entry per SSID and level is
                                // kept; unassessed entries map to a null level, so they collapse
                                // with each other but not with assessed ones.
                                if (!filter.RemoveDuplicate || !ret.Any(o => (o.Ssid == network.Ssid && Assessment2AssessmentLevel(o.Assessment) == Assessment2AssessmentLevel(network.Assessment))))
                                {
                                    ret.Add(network);
                                }
                            }
                        }
                        break;
                    // Times mode walks newest to oldest until PeriodNumber entries are collected.
                    // The count is checked after adding, so a PeriodNumber of 0 or less still
                    // returns one entry when any qualifies. Example: PeriodNumber 3 with
                    // RemoveDuplicate over A green, A green, B red, C yellow (newest first)
                    // returns A, B, C.
                    case PeriodType.Times:
                        for (int i = 0; i < count; i++)
                        {
                            if (!filter.OnlyIncludeAssessed || validNetworks[count - i - 1].Assessment != null)
                            {
                                Network network = validNetworks[count - i - 1];
                                if (!filter.RemoveDuplicate || !ret.Any(o => (o.Ssid == network.Ssid && Assessment2AssessmentLevel(o.Assessment) == Assessment2AssessmentLevel(network.Assessment))))
                                {
                                    ret.Add(network);
                                    if (ret.Count >= filter.PeriodNumber)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        LogUtil.Logger.Warn($"Unknow period type {filter.PeriodType}, will return empty list");
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Marks a history entry as promoted and saves, returning true only then. The entry must
        /// exist with no promote time, and no entry sharing its hashed SSID may have a promote time
        /// or an assessment; that includes the entry itself, so an assessed entry is never
        /// promoted. Example: a network promoted earlier under another id blocks the promote for a
        /// new id.
        /// </summary>
        public bool UpdateNetworkHistoryPromoteInfoAcoordingly(string id, DateTime dateTime)
        {
            bool ret = false;
            NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
            Network network = networkHistory.Networks.FirstOrDefault(o => (o.Id == id && o.PromoteTime == null));
            if (network != null)
            {
                //in fact that user might disable and reenable WiFi Protect in the same WiFi access point,
                //so we also need filter out promoted toast for the networks that we have promoted toast for the same network before.
                //unpromoted network that had a assessment might be a WiFiProtect off-on-again during connected a same WiFi access point, so also filtered here
                if (!networkHistory.Networks.Any(o => string.Equals(o.HashedSsid, network.HashedSsid, StringComparison.InvariantCultureIgnoreCase) && (o.PromoteTime != null || o.Assessment != null)))
                {
                    // The current time is stored here; IsNetworkPromoted and the polling thread
                    // read this field to stop further promotes.
                    network.PromoteTime = DateTime.Now;
                    _userDataAgent.SaveNetworkHistory(networkHistory);
                    ret = true;
                }
                else
                {
                    LogUtil.Logger.Warn($"network for id {id} already promoted or assessed before");
                }
            }
            else
            {
                LogUtil.Logger.Warn($"network item for id {id} not exist or already promoted before");
            }
            return ret;
        }
        #endregion
         

        /// <summary>
        /// Aborts a running poll, as the network event methods do.
        /// </summary>
        public void CloseThread()
        {
            //v327 avoid popup for unfinished assesed network when LWS stop
            lock (_internetCheckThreadlock)
            {
                if (_internetCheckThread != null && _internetCheckThread.IsAlive)
                {
                    _internetCheckThread.Abort();
                    _internetCheckThread = null;
                }
            }
        }

        #region Trim function
        //avoid other code change impact us
        //avoid unknown bugs cause invalid data never be deleted
        //用于修正不符合设计约束的message history记录，以防不符合设计约束的数据无法被设计约束移除逻辑清除，形成message history数据被无限制增长，无法删除包含非法数据的message history记录
        private bool TrimMessageHistory(MessageHistory history)
        {
            // Normalizes the message history to one entry per SSID, no entry with an empty SSID,
            // and per level only the records the popup logic expects. Returns true when anything
            // changed, so callers save the result.
            bool ret = false;

            int count = history.Networks.Count;
            // The loop walks from the last entry toward the front; i counts entries kept at the
            // tail, and removals shrink count instead of advancing i. It stops before index 0,
            // which serves only as a merge target. Example: [A, B, A, empty] becomes [A, B]: the
            // empty entry is removed, the second A merges into the first, then B finds no earlier
            // match.
            for (int i = 0; i < count - 1; )
            {
                if (string.IsNullOrEmpty(history.Networks[count - 1 - i].Ssid))
                {
                    history.Networks.RemoveAt(count - 1 - i);
                    count--;
                    ret = true;
                    continue;
                }

                // The search covers only indices before the current entry, so a later duplicate
                // merges into the earliest entry with that SSID.
                int j = history.Networks.FindIndex(0, count - i - 1, (o) => (o.Ssid == history.Networks[count - 1 - i].Ssid));
                if (j >= 0)
                {
                    //过滤已添加过处理历史的SSID记录，将重复项数据的MessageRecord往第一个匹配记录中进行合并
                    history.Networks[j].Records.AddRange(history.Networks[count - 1 - i].Records);
                    history.Networks.RemoveAt(count - 1 - i);
                    count--;
                    ret = true;
                }
                else
                {
                    i++;
                }
            }

            foreach (MessageNetwork network in history.Networks)
            {
                //合并后可能发送绿色提示后被用户操作过絮乱数据文件记录
                if (network.Records.RemoveAll(x => ((x.No == null || x.No > 1) && x.Level == AssessmentLevel.Green)) > 0)
                {
                    // Green: records with no number or a number above 1 are dropped, leaving only
                    // No 1.
                    ret = true;
                }

                //合并后可能发送绿色提示重复记录
                List<MessageRecord> existGreenRecords = network.Records.FindAll(x => (x.No == 1 && x.Level == AssessmentLevel.Green));
                // Of several green No 1 records the earliest by date is kept; Nullable.Compare
                // puts a null date before any date, so an undated record wins.
                if (existGreenRecords.Count > 1)
                {
                    existGreenRecords.Sort(delegate (MessageRecord x1, MessageRecord x2)
                    {
                        return Nullable.Compare(x1.Date, x2.Date);
                    });
                    for (int i = 1; i < existGreenRecords.Count; i++)
                    {
                        network.Records.Remove(existGreenRecords[i]);
                    }
                    ret = true;
                }

                //合并后可能发送过黄色提示后被用户操作过絮乱数据文件记录
                if (network.Records.RemoveAll(x => ((x.No == null || x.No > 2) && x.Level == AssessmentLevel.Yellow)) > 0)
                {
                    // Yellow: records with no number or a number above 2 are dropped.
                    ret = true;
                }
                // An ignored first yellow popup means no second one is due, so any yellow record
                // numbered 2 or higher is removed.
                if (network.Records.Any(x => x.No == 1 && x.Action == MessageAction.Ignore && x.Level == AssessmentLevel.Yellow))
                {
                    if (network.Records.RemoveAll(x => (x.No >= 2 && x.Level == AssessmentLevel.Yellow)) > 0)
                    {
                        ret = true;
                    }
                }

                //合并后可能发送黄色提示重复记录
                List<MessageRecord> existYellowRecords = network.Records.FindAll(x => (x.No == 1 && x.Level == AssessmentLevel.Yellow));
                // Duplicate yellow No 1 records keep only the earliest, as for green.
                if (existYellowRecords.Count > 1)
                {
                    existYellowRecords.Sort(delegate (MessageRecord x1, MessageRecord x2)
                    {
                        return Nullable.Compare(x1.Date, x2.Date);
                    });
                    for (int i = 1; i < existYellowRecords.Count; i++)
                    {
                        network.Records.Remove(existYellowRecords[i]);
                    }
                    ret = true;
                }

                //合并后可能发送过黄色提示后被用户操作过絮乱数据文件记录
                List<MessageRecord> existYellowRecordsFilterd = network.Records.FindAll(x => (x.No == 2 && x.Level == AssessmentLevel.Yellow));
                // Duplicate yellow No 2 records likewise keep only the earliest.
                if (existYellowRecordsFilterd.Count > 1)
                {
                    existYellowRecordsFilterd.Sort(delegate (MessageRecord x1, MessageRecord x2)
                    {
                        return Nullable.Compare(x1.Date, x2.Date);
                    });
                    for (int i = 1; i < existYellowRecordsFilterd.Count; i++)
                    {
                        network.Records.Remove(existYellowRecordsFilterd[i]);
                    }
                    ret = true;
                }

                //合并后可能发送过红色提示后被用户操作过絮乱数据文件记录
                if (network.Records.RemoveAll(x => ((x.No == null || x.No > 2) && x.Level == AssessmentLevel.Red)) > 0)
                {
                    // Red: records with no number or a number above 2 are dropped.
                    ret = true;
                }

                //合并后可能发送红色提示重复记录
                List<MessageRecord> existRedRecords = network.Records.FindAll(x => (x.No == 1 && x.Level == AssessmentLevel.Red));
                // Duplicate red No 1 records are reduced to one, keeping the record that ends up
                // last after the sort below.
                if (existRedRecords.Count > 1) //多条被认为异常
                {
                    existRedRecords.Sort(delegate (MessageRecord x1, MessageRecord x2)
                    {
                        // Every compared No is 1 here, so the comparison finds all records equal,
                        // and List.Sort does not keep the original order of equal items.
                        return Nullable.Compare(x1.No, x2.No);
                    });
                    for (int i = 0; i < existRedRecords.Count - 1; i++)
                    {
                        network.Records.Remove(existRedRecords[i]);
                    }
                    ret = true;
                }
            }
            return ret;
        }
        //avoid other code change impact us
        //avoid unknown bugs cause invalid data never be deleted
        //用于修正不符合设计约束的network history记录，以防不符合设计约束的数据无法被设计约束移除逻辑清除，形成network history数据被无限制增长，无法删除包含非法数据的network history记录
        private void TrimNetworkHistory(NetworkHistory networkHistory)
        {
            // Splits entries by whether Ssid is set; entries without one were stripped earlier and
            // are tracked only by HashedSsid.
            List<Network> validNetworks = networkHistory.Networks.FindAll(o => (o.Ssid != null));
            List<Network> invalidNetworks = networkHistory.Networks.FindAll(o => (o.Ssid == null));

            //trim duplicates assessed records
            //sort to make recent record put at end of list and old record put at begin of list
            validNetworks.Sort(delegate (Network x, Network y)
            {
                return DateTime.Compare(x.StartTime, y.StartTime);
            });

            // The newest entry, if still open and unassessed, is the connection whose assessment
            // is pending; it is held aside so the assessed-only trim below does not strip it.
            Network unfinishedAssess = null;
            if (validNetworks.Count > 0)
            {
                // This assessment that should be performined during system startup, and have no ssid info but ssid is parsed
                if (validNetworks[validNetworks.Count - 1].StopTime == null && validNetworks[validNetworks.Count - 1].Assessment == null)
                {
                    unfinishedAssess = validNetworks[validNetworks.Count - 1];
                    validNetworks.RemoveAt(validNetworks.Count - 1);
                }

                // Every entry the assessed trim rejects has its Ssid cleared and joins the
                // ssid-less list; it keeps its id and hash, so the polling thread and the promote
                // check can still find it. Example: an older open unassessed entry for the same
                // SSID is rejected here and loses its Ssid.
                foreach (Network network in TrimAssessedNetwork(validNetworks)) //we can safely clear ssid here
                {
                    network.Ssid = null;
                    invalidNetworks.Add(network);
                }
            }

            // The ssid-less list, now including newly stripped entries, is deduplicated, aged out
            // and capped.
            TrimUnassessedNetwork(invalidNetworks);

            //Re-updated assessed element list
            networkHistory.Networks.Clear();
            // The history is rebuilt in three groups: ssid-less entries, the pending entry, then
            // the kept entries, which TrimAssessedNetwork leaves sorted by SSID and newest first
            // rather than by time.
            networkHistory.Networks.AddRange(invalidNetworks); //case #1: 可能包含ssid为空的记录 
            if (unfinishedAssess != null)
            {
                networkHistory.Networks.Add(unfinishedAssess); //case #2: 可能包含设备开机过程中未完成评估的记录（开机自动评估的记录）
            }
            networkHistory.Networks.AddRange(validNetworks); //case #3: 可能包含设备开机过程中已完成评估的记录（开机自动评估的记录） 
        }

        /// <summary>
        /// Reduces the list in place to assessed entries without adjacent same-level repeats per
        /// SSID and no more than MaxCountForAssessedNetworkHistory overall, and returns every
        /// rejected entry.
        /// </summary>
        private List<Network> TrimAssessedNetwork(List<Network> assessNetworks) //remove records that are invalid or overwrited by latest ones
        {
            List<Network> trimeeNetworks = new List<Network>();

            //filter unassessed records
            foreach (Network network in assessNetworks.FindAll(o => o.Assessment == null))
            {
                // Unassessed entries are always rejected.
                if (assessNetworks.Remove(network))
                {
                    trimeeNetworks.Add(network);
                }
            }

            // Ordering by SSID ignoring case, then newest first, makes entries of one SSID
            // adjacent with the newest at the front of each group.
            assessNetworks.Sort(delegate (Network x, Network y)
            {
                if (!string.Equals(x.Ssid, y.Ssid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return string.Compare(x.Ssid, y.Ssid, StringComparison.InvariantCultureIgnoreCase);
                }
                return DateTime.Compare(y.StartTime, x.StartTime);
            });

            //filter duplicate  assessed records
            int count = assessNetworks.Count;
            // Walking backward and removing at i leaves indices below i unchanged. Within a group,
            // an entry whose level equals the next newer one is dropped, so only adjacent repeats
            // collapse. Example: newest to oldest green, green, red keeps the first green and red;
            // green, red, green keeps all three.
            for (int i = count - 1; i > 0; i--)
            {
                Network network = assessNetworks[i];
                // The equality test below is case-sensitive while the sort ignores case, so SSIDs
                // differing only in case sit together but are not collapsed.
                Network beforeNetwork = assessNetworks[i - 1];
                //for 'adjacent' record with same ssid (record must be adjacent although they are ordered by ssid and starttime)
                if (network.Ssid == beforeNetwork.Ssid)
                {
                    //use new record when assesment level is duplicate with oldest record
                    if (Assessment2AssessmentLevel(network.Assessment) == Assessment2AssessmentLevel(beforeNetwork.Assessment))
                    {
                        trimeeNetworks.Add(network);
                        assessNetworks.RemoveAt(i);
                    }
                    //for other condition keep use oldest one now.
                }
            }

            //avoid too many records in file
            if (assessNetworks.Count > PluginConstants.Get.MaxCountForAssessedNetworkHistory)
            {
                count = assessNetworks.Count;
                // Over the cap, the list is resorted newest first and the oldest overCount entries
                // move from the tail to the rejected list. Example: a cap of 50 with 53 entries
                // rejects the 3 oldest.
                int overCount = count - PluginConstants.Get.MaxCountForAssessedNetworkHistory;
                //filter out oldest several
                assessNetworks.Sort(delegate (Network x, Network y)
                {
                    return DateTime.Compare(y.StartTime, x.StartTime);
                });
                for (int i = 0; i < overCount; i++)
                {
                    //move oldest one from the tail to trimee list
                    trimeeNetworks.Add(assessNetworks[count - 1 - i]);
                    assessNetworks.RemoveAt(count - 1 - i);
                }
            }

            return trimeeNetworks;
        }

        /// <summary>
        /// Prunes entries known only by hash: drops those without a hash, drops those whose start
        /// time plus MaxTimeSpanForUnAssessedNetworkHistory has passed, folds entries sharing a
        /// hash into one, and caps the count. Removed entries are discarded, not returned.
        /// </summary>
        private void TrimUnassessedNetwork(List<Network> unAssessNetworks) //remove records that ssid is not know yet
        {
            //remove useless history records
            unAssessNetworks.RemoveAll(o => (o.HashedSsid == null));

            //remove outdated record that ssid is not know yet like connection stop
            unAssessNetworks.RemoveAll(o => ((o.StartTime + PluginConstants.Get.MaxTimeSpanForUnAssessedNetworkHistory) < DateTime.Now));

            //filter duplicate unAssessed records and match with its assessed record if have
            unAssessNetworks.Sort(delegate (Network x, Network y)
            {
                // Case-insensitive hash order groups equal hashes, newest first within each group.
                if (!string.Equals(x.HashedSsid, y.HashedSsid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return string.Compare(x.HashedSsid, y.HashedSsid, StringComparison.InvariantCultureIgnoreCase);
                }
                return DateTime.Compare(y.StartTime, x.StartTime);
            });

            int count = unAssessNetworks.Count;
            // Each entry is compared with the newer one just before it; the older is folded into
            // the newer and removed. Walking from the end lets a chain collapse forward: of three
            // entries with one hash, the oldest merges into the middle one, which then merges into
            // the newest.
            for (int i = count - 1; i > 0; i--)
            {
                Network network = unAssessNetworks[i];
                Network beforeNetwork = unAssessNetworks[i - 1];
                //for 'adjacent' record with same ssid (record must be adjacent although they are ordered by ssid and starttime)
                if (string.Equals(network.HashedSsid, beforeNetwork.HashedSsid, StringComparison.InvariantCultureIgnoreCase))
                {
                    //use oldest record with max valid info
                    if (network.PromoteTime != null && beforeNetwork.PromoteTime == null)
                    {
                        // A promote time or assessment held only by the older entry is carried
                        // over, so the promote check in UpdateNetworkHistoryPromoteInfoAcoordingly
                        // still sees it after the merge.
                        beforeNetwork.PromoteTime = network.PromoteTime;
                    }
                    if (network.Assessment != null && beforeNetwork.Assessment == null)
                    {
                        // Explanations travel only together with the assessment.
                        beforeNetwork.Assessment = network.Assessment;
                        beforeNetwork.Explanations = network.Explanations;
                    }
                    unAssessNetworks.RemoveAt(i);
                }
            }

            //avoid too many records in file
            if (unAssessNetworks.Count > PluginConstants.Get.MaxCountForUnAssessedNetworkHistory)
            {
                count = unAssessNetworks.Count;
                // Over MaxCountForUnAssessedNetworkHistory, the oldest surplus entries are dropped
                // after a newest-first sort.
                int overCount = count - PluginConstants.Get.MaxCountForUnAssessedNetworkHistory;
                //filter out oldest several
                unAssessNetworks.Sort(delegate (Network x, Network y)
                {
                    return DateTime.Compare(y.StartTime, x.StartTime);
                });
                for (int i = 0; i < overCount; i++)
                {
                    //move out oldest one
                    unAssessNetworks.RemoveAt(count - 1 - i);
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps five assessment values onto three levels: Neutral and SlightlyAbnormal to green,
        /// Abnormal and Suspicious to yellow, HighlySuspicious to red. Any other value throws, and
        /// the exception reaches the callers of the trims and of GetNetworkHistory.
        /// </summary>
        private AssessmentLevel Assessment2AssessmentLevel(Assessment assessment)
        {
            if (assessment == Assessment.Neutral || assessment == Assessment.SlightlyAbnormal)
            {
                return AssessmentLevel.Green;
            }
            else if (assessment == Assessment.Abnormal || assessment == Assessment.Suspicious)
            {
                return AssessmentLevel.Yellow;
            }
            else if (assessment == Assessment.HighlySuspicious)
            {
                return AssessmentLevel.Red;
            }
            throw new ArgumentOutOfRangeException("Unknown argument value: " + assessment.ToString());
        }

        private AssessmentLevel? Assessment2AssessmentLevel(Assessment? assessment)
        {
            // A null assessment maps to a null level, so unassessed entries compare equal to each
            // other in the duplicate checks.
            return assessment == null ? null : (AssessmentLevel?)Assessment2AssessmentLevel((Assessment)assessment);
        }

        #region Secondary Popup Notification Timer
        /// <summary>
        /// Re-pops the notification for the current SSID and level. It runs on a thread-pool
        /// thread, as System.Timers.Timer does without a synchronizing object, and reads _ssid and
        /// _level without their lock. Nothing is shown unless the message history already holds a
        /// record of that level for the SSID.
        /// </summary>
        private void SecondaryNotificationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            MessageHistory messageHistory = _userDataAgent.GetMessageHistory();
            MessageNetwork network = messageHistory.Networks.FirstOrDefault(x => x.Ssid == _ssid);
            if (network != null && network.Records.Any(x => x.Level == _level))
            {
                // Records of this level numbered above 1 are removed and saved first, so the
                // handler always starts from the first-popup record alone.
                if (network.Records.Any(x => x.No.HasValue && x.No.Value > 1 && x.Level.Value == _level))
                {
                    LogUtil.Logger.Warn($"expecting message record for network \"{_ssid}\" level \"{_level}\" no>1 not exist, but find exist, will remove them");
                    network.Records.RemoveAll(x => (x.No.HasValue && x.No.Value > 1 && x.Level == _level));
                    _userDataAgent.SaveMessageHistory(messageHistory);
                }

                MessageRecord lastPopupRecord = null;
                switch (_level)
                {
                    // Yellow: unless the first popup was ignored, a No 2 record is added and the
                    // popup shown again; this uses up the second yellow popup, so the next
                    // YellowNetworkConnected stays silent.
                    case AssessmentLevel.Yellow:
                        lastPopupRecord = network.Records.FirstOrDefault(x => (x.No == 1 && x.Level.Value == AssessmentLevel.Yellow));
                        if (lastPopupRecord != null && lastPopupRecord.Action == MessageAction.Ignore)
                        {
                            LogUtil.Logger.Info($"{lastPopupRecord.Level} message for {network.Ssid} already popuped on {lastPopupRecord.Date} with action {lastPopupRecord.Action}");
                        }
                        else
                        {
                            network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Yellow, No = 2, Action = null, Date = DateTime.Now });
                            _userDataAgent.SaveMessageHistory(messageHistory);
                            _notificationAgent.PopupYellowNetworkConnected(_ssid);
                        }
                        break;
                    // Red: the No 1 record is redated, or recreated if missing, and the popup is
                    // always shown. Since any No 2 was removed above, the next RedNetworkConnected
                    // finds only No 1 and shows another popup.
                    case AssessmentLevel.Red:
                        lastPopupRecord = network.Records.FirstOrDefault(x => ((x.No == 1) && x.Level.Value == AssessmentLevel.Red));
                        if (lastPopupRecord != null)
                        {
                            LogUtil.Logger.Info($"{lastPopupRecord.Level} message for {network.Ssid} already popuped on {lastPopupRecord.Date} with action {lastPopupRecord.Action}");
                            lastPopupRecord.Date = DateTime.Now; //update populated date to avoid later trim remove: the red popup record normally have 24hour valid time
                        }
                        else
                        {
                            network.Records.Add(new MessageRecord() { Level = AssessmentLevel.Red, No = 1, Action = null, Date = DateTime.Now });
                        }
                        _userDataAgent.SaveMessageHistory(messageHistory);
                        _notificationAgent.PopupRedNetworkConnected(_ssid);
                        break;
                    // Green and any other level are never re-popped.
                    default:
                        LogUtil.Logger.Warn($"secondary notification timeout for unexpected {_level} network {_ssid}, do nothing");
                        break;
                }
            }
            else
            {
                LogUtil.Logger.Warn($"expecting message record for network \"{_ssid}\" level \"{_level}\" exist, but find not exist");
            }
        }
        #endregion

        /// <summary>
        /// Runs on the polling thread for one new history entry. It loops until the entry is
        /// already promoted, has been trimmed away, the internet check succeeds and the promote
        /// path finishes, or the thread is aborted; without internet it sleeps 30 seconds per
        /// retry. Each pass rereads the history, so changes saved by other methods are seen.
        /// </summary>
        private void CheckInternetCapablityAndPromoteIfNeccessary(string id, string ssid, Guid interfaceId)
        {
            LogUtil.Logger.Info(id +":" + ssid + " internet capability checking start");
            // Start of polling, used to hold the toast until a minimum time after the connection.
            DateTime startTime= DateTime.Now;
            try
            {
                while (true)
                {
                    // Checked on every pass, so a promote saved by another path ends the loop.
                    if (IsNetworkPromoted(id))
                    {
                        LogUtil.Logger.Info(id + ":" + ssid + " already promoted before");
                        break;
                    }
                    if (Wlan.CheckForInternetConnection(interfaceId))
                    {
                        LogUtil.Logger.Info(id +":" + ssid + " have internet connection");

                        //If a network is disconnected in the half of its assessment, then connected again later,
                        //should we popup the prompte2enable toast again?
                        //seems not a necessary(although below code won't hit tihs case here).
                        if (!IsNetworkHistoryExist(id))
                        {
                            // The entry can vanish when a trim merges, ages out or caps it; then
                            // no toast is shown.
                            break;
                        }

                        //popup assessment result maybe postpone for InteractWithRemote might just imediately disconnected current connection if ActiveThreatReport disbale and avUai return false
                        //in that case, customer may won't see the result because Wifi is disconnected at the same time when we popup it
                        //so we added another timespan before notification to make sure even Wifi is disabled imediately by InteractWithRemote, customer will see notifications anyway
                        if (DateTime.Now - startTime < PluginConstants.Get.MinTimeSpanBetweenNormalConnectAndDisconnect)
                        {
                            // Sleeps for the rest of the minimum span. Example: with a span of 10
                            // seconds and internet found after 3 seconds, the thread sleeps 7 more
                            // seconds before the toast checks.
                            Thread.Sleep(PluginConstants.Get.MinTimeSpanBetweenNormalConnectAndDisconnect - (DateTime.Now - startTime));
                        }

                        //check again promote toast is enabled or not now, since last check it might be postpone by tool or manual calcel
                        bool needPop2Toast = true; //popup unconditionally if product NA/ add-in absent
                        // The handler is asked at this late point, so a change made after polling
                        // began is respected.
                        if (NeedToPopupPromote2Toast != null)
                        {
                            needPop2Toast = NeedToPopupPromote2Toast();
                        }
                        if (!needPop2Toast)
                        {
                            break;
                        }
                        // Stops if the entry or its hashed SSID was already promoted or assessed;
                        // on success the promote time is saved before the popup.
                        if (!UpdateNetworkHistoryPromoteInfoAcoordingly(id, DateTime.Now))
                        {
                            break;
                        }
                        _notificationAgent.PopupPromoteToEnable2Notification(ssid);

                        //save promote2toast state for UI display of pp2tsate because v3 Assessment history UI design.
                        _userDataAgent.SavePromoteToastState(new PromoteToastState() { PromoteTime = DateTime.Now });

                        break;
                    }
                    else
                    {
                        LogUtil.Logger.Info(id + ":" + ssid + " don't have internet connection, try again 1 min later");
                        Thread.Sleep(TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (ThreadAbortException)
            {        
                LogUtil.Logger.Info(id + ":" + ssid + " internet capability checking aborted");
                // ResetAbort cancels the automatic re-raise of ThreadAbortException at the end of
                // this catch block, so the completion log below still runs and the thread ends
                // normally.
                Thread.ResetAbort();
            }
            catch (Exception e)
            {
                // Any other exception is logged and swallowed, ending polling without a toast.
                LogUtil.Logger.Info(id + ":" + ssid + " internet capability checking exception, msm: " + e.Message);
            }
            LogUtil.Logger.Info(id + ":" + ssid + " internet capability checking complete");
        }

        /// <summary>
        /// Produces a SHA-256 over the UTF-16 little-endian bytes of the SSID as 64 lowercase hex
        /// digits; the hash lets entries be grouped after their Ssid is cleared, and callers
        /// compare it ignoring case.
        /// </summary>
        private static string HashSsid(string ssid)
        {
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(Encoding.Unicode.GetBytes(ssid))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Reloads the history from user data on each call; true when the entry with this id has a
        /// promote time.
        /// </summary>
        private bool IsNetworkPromoted(string id)
        {
            bool ret = false;
            NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
            if (networkHistory.Networks.FirstOrDefault(o => (o.Id == id && o.PromoteTime != null)) != null)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// True while any entry still carries the id, including entries stripped down to their
        /// hash.
        /// </summary>
        private bool IsNetworkHistoryExist(string id)
        {
            bool ret = false;
            NetworkHistory networkHistory = _userDataAgent.GetNetworkHistory();
            if (networkHistory.Networks.FirstOrDefault(o => (o.Id == id)) != null)
            {
                ret = true;
            }
            return ret;
        }
    }
}
