/*
 * Builds the Wi-Fi report: the nearby networks, the network now connected, and a security rating
 * for each. GetWlanResultAsync holds a shared lock while it reloads network history, runs a
 * blocking native scan through WiFiNetworks, and then turns the scanned entries into Network
 * items. Those items are filtered to one per SSID, grouped by rating, ordered by signal and cut to
 * twenty. WiFiNetworks also keeps a list of saved networks in a per-user setting, merged with the
 * Windows Wi-Fi profiles when it loads. ResponseExtension and WiFiSecurityStateEventArgs are small
 * helpers for building replies and carrying a state change.
 */
using RenveVel.Model.NetworkHistory;
using RenveVel.PayloadTypes;
using RenveVel.Services;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using NetworkHistory = RenveVel.Model.NetworkHistory.NetworkHistory;

namespace RenveVel
{
    /// <summary>
    /// Static entry point, so every caller shares one WiFiNetworks instance and one lock.
    /// </summary>
    public static class WiFiManager
    {
        /// <summary>
        /// Created once in the static constructor, and both the public calls scan into it. The
        /// connected network and the history it reads are static members of WiFiNetworks, so they
        /// are shared as well.
        /// </summary>
        private readonly static WiFiNetworks WiFiNetworks;

        /// <summary>
        /// Set only by LoadScanCacheExpiredTime: 10 by default, or the cloud value when that parses
        /// as an integer.
        /// </summary>
        private static int _scanCacheExpiredMinutes;
        /// <summary>
        /// Guards the whole history-scan-convert sequence, so two callers cannot interleave updates
        /// to the shared AvailableWiFiNetworks.
        /// </summary>
        private static object gLockObj;

        /// <summary>
        /// Runs on first use of the class. The lock object is created before anything else, and
        /// Load reads the saved list and also writes it back.
        /// </summary>
        static WiFiManager()
        {
            gLockObj = new object();
            LoadScanCacheExpiredTime();
            WiFiNetworks = WiFiNetworks.Load();
        }
        /// <summary>
        /// Does all of its work synchronously under the lock and returns an already-completed task.
        /// On any exception it logs the error and returns whatever parts of the result were already
        /// filled in.
        /// </summary>
        public static Task<WlanResult> GetWlanResultAsync()
        {
            WlanResult wlanResult = new WlanResult();

            try
            {
                lock (gLockObj)
                {
                    // Must come before the scan, because ToNetworks calls GetWiFiStartTime, which
                    // reads the history loaded here.
                    WiFiNetworks.UpdateNetworkHistory();
                    var scanNetworksTask = ScanWiFiNetworks();// Ensure fresh results first!
                    // ScanWiFiNetworks has already waited for the native scan, so this wait
                    // returns at once. The task is null when no adapter was found.
                    scanNetworksTask?.Wait(30000);
                    // Comes from the static property that the scan just refreshed. It is null if
                    // nothing is connected.
                    wlanResult.Network = WiFiNetworks.CurrentConnectedNetwork;
                    // When no adapter exists the task is null, so ScanNetworks keeps its default
                    // value.
                    if (scanNetworksTask?.Result != null)
                    {
                        // The connected SSID is passed in so that SortNetworks can put that
                        // network at the top.
                        wlanResult.ScanNetworks = SortNetworks(ToNetworks(scanNetworksTask.Result), wlanResult.Network?.Ssid);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"Got exception:{ex.Message}");
            }
            return Task.FromResult(wlanResult);
        }

        /// <summary>
        /// Blocks for up to 30 seconds on the native scan and returns the shared instance wrapped
        /// in a completed task.
        /// </summary>
        public static Task<WiFiNetworks> ScanWiFiNetworks()
        {
            try
            {
                // Task.Wait wraps a fault from the scan in an AggregateException, so the adapter
                // check below looks at InnerException.
                WiFiNetworks.ScanAvailableWiFiNetworks().Wait(30000);
            }
            catch (Exception ex)
            {

                if (ex.InnerException != null && ex.InnerException is NoWiFiAdapterException)
                {
                    // A null result tells GetWlanResultAsync that there is no Wi-Fi adapter at
                    // all. Other errors still return the instance with its last scan.
                    return null;
                }
                LogUtil.Logger.Info($"ScanWiFiNetworks() got exception. {ex.Message}");

            }
            return Task.FromResult(WiFiNetworks);
        }

        /// <summary>
        /// Orders the list in four tiers: the connected network, then Neutral, then Abnormal, then
        /// every other rating. Each tier except the first is sorted by NetworkSignalComparer, and
        /// at most 20 entries are kept. Example: the connected SSID, two Neutral networks with 4
        /// and 2 bars, and one HighlySuspicious network give the order connected, 4, 2, suspicious.
        /// </summary>
        private static List<Network> SortNetworks(List<Network> list, string currentConnectedNetworkSSID)
        {
            var tempList = new List<Network>();
            var retList = new List<Network>();
            var zeroSingalList = new List<Network>();
            var abnormalList = new List<Network>();
            var nomalList = new List<Network>();

            foreach (Network network in list)
            {
                // A null or empty SSID is never treated as connected, so every entry then falls
                // through to the rating tiers.
                if (!string.IsNullOrEmpty(currentConnectedNetworkSSID) && network.Ssid == currentConnectedNetworkSSID)
                {
                    tempList.Add(network);
                    continue;
                }

                if (network?.Assessment == Assessment.Neutral)
                {
                    zeroSingalList.Add(network);
                    continue;
                }

                if (network?.Assessment == Assessment.Abnormal)
                {
                    abnormalList.Add(network);
                    continue;
                }

                nomalList.Add(network);
            }

            zeroSingalList.Sort(new NetworkSignalComparer());
            abnormalList.Sort(new NetworkSignalComparer());
            nomalList.Sort(new NetworkSignalComparer());

            tempList.AddRange(zeroSingalList);
            tempList.AddRange(abnormalList);
            tempList.AddRange(nomalList);

            // With the connected entry counted, the result never holds more than 20 networks.
            retList.AddRange(tempList.Take(20));

            return retList;
        }

        /// <summary>
        /// Turns the scan entries into Network items, skipping blank SSIDs. Monitor locks can be
        /// re-entered, so calling this while GetWlanResultAsync already holds gLockObj does not
        /// block.
        /// </summary>
        private static List<Network> ToNetworks(WiFiNetworks networks)
        {
            lock (gLockObj)
            {
                var list = new List<Network>();
                if (networks?.AvailableWiFiNetworks != null)
                {
                    foreach (var network in networks.AvailableWiFiNetworks)
                    {
                        if (string.IsNullOrEmpty(network.Ssid)) continue;

                        var net = new Network
                        {
                            Ssid = network.Ssid,
                            InterfaceGuid = network.InterfaceGuid,
                            SignalBars = network.SignalBars,
                            Assessment = WiFiNetworks.NetSecurityToAssessment(network.AuthenticationType, network.EncryptionType),
                            StartTime = WiFiNetworks.GetWiFiStartTime(network.Ssid)
                        };
                        LogUtil.Logger.Info($"network is {net.Ssid}, StartTime is {net.StartTime.ToString("s")}, Signal bar is {net.SignalBars}, AuthenticationType is {network.AuthenticationType}, EncryptionType is {network.EncryptionType}");

                        // Keeps only the first entry for each SSID, comparing case-insensitively.
                        // Because the scan puts the connected network first, that entry survives
                        // over any duplicates.
                        if (list.FirstOrDefault(x => x.Ssid.Equals(net.Ssid, StringComparison.InvariantCultureIgnoreCase)) == null)
                        {
                            list.Add(net);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Never throws. If the cloud setting is missing, cannot be read or is not an integer, the
        /// value stays at 10.
        /// </summary>
        private static void LoadScanCacheExpiredTime()
        {
            _scanCacheExpiredMinutes = 10;

            try
            {
                AddinEnvironment.CloudSettings.TryGetValue("ScanCacheExpired", out string scanCacheExpiredTime);

                if (int.TryParse(scanCacheExpiredTime, out int time))
                {
                    _scanCacheExpiredMinutes = time;
                }
            }
            catch
            {
                // Do Nothing
            }
        }
    }

    /// <summary>
    /// Sorts by signal, strongest first, and breaks ties by SSID in ascending order, ignoring case.
    /// Example: 4 bars against 2 bars returns -1, so the 4-bar network comes first. Two 3-bar
    /// networks named "b" and "A" give 1, so "A" comes first.
    /// </summary>
    public class NetworkSignalComparer : IComparer<Network>
    {
        public int Compare(Network left, Network right)
        {
            try
            {
                // With lifted nullable comparison, a null side makes this false and the equality
                // check true only when both sides are null, so one-sided nulls return 1.
                if (left?.SignalBars > right?.SignalBars)
                {
                    return -1;
                }

                if (left?.SignalBars == right?.SignalBars)
                {
                    if (string.Compare(left?.Ssid, right?.Ssid, StringComparison.InvariantCultureIgnoreCase) > 0)
                        return 1;

                    if (string.Compare(left?.Ssid, right?.Ssid, StringComparison.InvariantCultureIgnoreCase) < 0)
                        return -1;

                    return 0;
                }
                return 1;
            }
            catch (Exception)
            {
                // Any failure during comparison treats the two items as equal and does not stop
                // the sort.
                return 0;
            }
            
        }
    }

    /// <summary>
    /// Holds the saved-network list, which is stored as JSON in a per-user setting, and the latest
    /// scan results. The connected network and the network history are static and are not
    /// serialized.
    /// </summary>
    public class WiFiNetworks : Serialization<WiFiNetworks>
    {
        /// <summary>
        /// One native WLAN agent is shared by every instance and static method that lists adapters.
        /// </summary>
        private static readonly IWlanAgent _wlanAgent = new WlanAgent();

        /// <summary>
        /// Private so that instances are made only through Load, and both lists start out empty
        /// rather than null.
        /// </summary>
        private WiFiNetworks()
        {
            SavedWiFiNetworks = new List<SavedWiFiNetwork>();
            AvailableWiFiNetworks = new List<AvailableWiFiNetwork>();
        }

        [JsonIgnore]
        public static Network CurrentConnectedNetwork { get; set; }

        [JsonProperty("SavedWiFiNetworks")]
        public List<SavedWiFiNetwork> SavedWiFiNetworks { get; set; }

        [JsonProperty("AvailableWiFiNetworks")]
        public List<AvailableWiFiNetwork> AvailableWiFiNetworks { get; set; }

        [JsonIgnore]
        private static NetworkHistory NetworkHistory { get; set; }

        /// <summary>
        /// Starts from the stored list when it holds at least one entry. If the list is empty,
        /// missing or cannot be parsed, it keeps the empty list. Windows profiles are then merged
        /// in and the result is written back.
        /// </summary>
        public static WiFiNetworks Load()
        {
            var wifiNetworks = new WiFiNetworks();

            try
            {
                string val = AddinSetting.CurrentUser.Read("WiFiSecurity-SavedWiFiNetworks");
                var list = string.IsNullOrEmpty(val) ? null : JsonConvert.DeserializeObject<List<SavedWiFiNetwork>>(val);
                if (list?.Count > 0)
                {
                    wifiNetworks.SavedWiFiNetworks = list;
                }
            }
            catch
            {
            }

            // Every Windows Wi-Fi connection profile not yet saved is added with an unknown
            // last-connected time, so networks joined outside this add-in are remembered too.
            NetworkInformation.GetConnectionProfiles().Where(profile => profile.IsWlanConnectionProfile && profile.NetworkSecuritySettings != null).ToList().ForEach(profile =>
            {
                // The SSID match is case-sensitive, so a profile that differs from a saved entry
                // only in case is added as a separate entry.
                if (wifiNetworks.SavedWiFiNetworks.FirstOrDefault(o => string.Equals(o.Ssid, profile.ProfileName, StringComparison.InvariantCulture)) == null)
                {
                    wifiNetworks.SavedWiFiNetworks.Add(new SavedWiFiNetwork()
                    {
                        Ssid = profile.ProfileName,
                        AuthenticationType = profile.NetworkSecuritySettings.NetworkAuthenticationType,
                        EncryptionType = profile.NetworkSecuritySettings.NetworkEncryptionType,
                        LastConnected = ImpreciseDateTime.Unknown.ToString()
                    });
                }
            });

            // Saving here means the merged profiles are stored even when nothing is ever saved
            // again.
            Save(wifiNetworks);

            return wifiNetworks;
        }

        public static void Save(WiFiNetworks wiFiNetworks)
        {
            // Only the saved-network list is stored. Scan results are kept in memory only.
            AddinSetting.CurrentUser.Write(
                    "WiFiSecurity-SavedWiFiNetworks", JsonConvert.SerializeObject(wiFiNetworks.SavedWiFiNetworks));
        }

        /// <summary>
        /// Picks the first adapter reported as Connected. If none is connected but one is
        /// Associating, it waits a second, reads the adapters again and retries for up to five
        /// seconds. It returns null when nothing connects or an error occurs.
        /// </summary>
        public static WlanConnectionInfo GetCurrentConnectedNetwork(List<WlanAdapter> interfaces = null)
        {
            WlanConnectionInfo connectionInfo = null;
            try
            {
                if (interfaces == null)
                {
                    // When called from the scan, the caller passes its adapter list, so no second
                    // query is made.
                    interfaces = _wlanAgent.GetWlanResultAsync().Result;
                }

                DateTime last = DateTime.Now;
                TimeSpan oneSecond = TimeSpan.FromSeconds(5);
                do  // when current interface is Associating, wait and try the next time.
                {
                    InterfaceState interfaceState = InterfaceState.Disconnected;
                    foreach (var wlanAdapter in interfaces)
                    {
                        if (wlanAdapter.State == InterfaceState.Connected)
                        {
                            connectionInfo = wlanAdapter.ConnectionInfo;
                            interfaceState = wlanAdapter.State;
                            break;
                        }
                        else if (wlanAdapter.State == InterfaceState.Associating)
                        {
                            interfaceState = wlanAdapter.State;
                        }
                    }

                    // If adapters are only Disconnected, the loop stops at once without waiting.
                    if (interfaceState != InterfaceState.Associating)
                    {
                        break;
                    }
                    else
                    {
                        LogUtil.Logger.Info("Current interface is associating to net work...");
                        Thread.Sleep(1000);
                        // The list is read again so the next pass sees whether the association has
                        // finished.
                        interfaces = _wlanAgent.GetWlanResultAsync().Result;
                    }
                }
                while (DateTime.Now - last < oneSecond);

                if (connectionInfo == null)
                {
                    LogUtil.Logger.Info("Get current connected wifi is null");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"Get current connected WIFI got exception:{ex.Message}");
            }
            return connectionInfo;
        }

        /// <summary>
        /// Looks up the SSID in the history loaded by UpdateNetworkHistory, with a case-sensitive
        /// match. If the history is absent or has no such entry, it returns DateTime.MinValue.
        /// </summary>
        public static DateTime GetWiFiStartTime(string ssid)
        {
            DateTime dateTime = DateTime.MinValue;
            try
            {
                Network network = NetworkHistory.Networks.FirstOrDefault((Network x) => x != null && x.Ssid != null && x.Ssid.Equals(ssid));
                if (network != null)
                {
                    dateTime = network.StartTime;
                }
            }
            catch
            {
            }
            return dateTime;
        }

        /// <summary>
        /// Throws instead of rating when there is no connection or the SSID is empty, so callers
        /// must handle that exception. The HighlySuspicious starting value is never returned.
        /// </summary>
        public static Assessment GetCurrentNetworkAccessment(WlanConnectionInfo currentNetwork)
        {
            Assessment result = Assessment.HighlySuspicious;
            if (currentNetwork != null && !string.IsNullOrEmpty(currentNetwork.Ssid))
            {
                result = NetSecurityToAssessment(currentNetwork.AuthenticationAlgorithm, currentNetwork.CipherAlgorithm);
            }
            else
            {
                throw new Exception();
            }

            return result;
        }

        /// <summary>
        /// Rates security from the WLAN algorithms. WPA3 variants, found by their enum name, and
        /// OWE are Neutral, and so are RSNA or RSNA_PSK with CCMP. Open with no cipher, or an
        /// Unknown authentication type, is HighlySuspicious, and everything else is Abnormal.
        /// Example: RSNA_PSK with TKIP matches no earlier rule and returns Abnormal.
        /// </summary>
        public static Assessment NetSecurityToAssessment(AuthenticationAlgorithm authenticationType, CipherAlgorithm encryptionType)
        {
            bool isWPA3 = authenticationType.ToString().ToLowerInvariant().StartsWith("wpa3");

            if (isWPA3 || authenticationType == AuthenticationAlgorithm.OWE)
            {
                return Assessment.Neutral;
            }

            if (authenticationType == AuthenticationAlgorithm.RSNA || authenticationType == AuthenticationAlgorithm.RSNA_PSK)
            {
                if (encryptionType == CipherAlgorithm.CCMP)
                {
                    return Assessment.Neutral;
                }
            }
            // The && binds tighter than ||, so Unknown authentication is HighlySuspicious whatever
            // the cipher.
            if (authenticationType == AuthenticationAlgorithm.Open && encryptionType == CipherAlgorithm.None ||
                authenticationType == AuthenticationAlgorithm.Unknown)
            {
                return Assessment.HighlySuspicious;
            }
            return Assessment.Abnormal;
        }

        /// <summary>
        /// Replaces the static history that GetWiFiStartTime reads. Call it before converting scan
        /// results.
        /// </summary>
        public static void UpdateNetworkHistory()
        {
            NetworkHistory = UserDataAgent.Instance.GetNetworkHistory();
        }

        /// <summary>
        /// Records the network that Windows uses for internet access. It adds a new entry or
        /// refreshes an existing one's security types and last-connected time, then saves. When
        /// there is no internet profile, nothing changes.
        /// </summary>
        public void SaveCurrentWiFiNetwork()
        {
            var connectedProfile = NetworkInformation.GetInternetConnectionProfile();

            if (connectedProfile != null)
            {
                var savedNetwork = SavedWiFiNetworks.FirstOrDefault(o => string.Equals(o.Ssid, connectedProfile.ProfileName, StringComparison.InvariantCulture));

                if (savedNetwork == null)
                {
                    SavedWiFiNetworks.Add(new SavedWiFiNetwork()
                    {
                        Ssid = connectedProfile.ProfileName,
                        AuthenticationType = connectedProfile.NetworkSecuritySettings.NetworkAuthenticationType,
                        EncryptionType = connectedProfile.NetworkSecuritySettings.NetworkEncryptionType,
                        LastConnected = ImpreciseDateTime.Now.ToString(),
                    });
                }
                else
                {
                    savedNetwork.AuthenticationType = connectedProfile.NetworkSecuritySettings.NetworkAuthenticationType;
                    savedNetwork.EncryptionType = connectedProfile.NetworkSecuritySettings.NetworkEncryptionType;
                    savedNetwork.LastConnected = ImpreciseDateTime.Now.ToString();
                }
                Save(this);
            }
        }

        /// <summary>
        /// Runs the scan on the thread pool. Only NoWiFiAdapterException faults the returned task;
        /// other errors are logged and leave AvailableWiFiNetworks unchanged.
        /// </summary>
        public Task ScanAvailableWiFiNetworks()
        {
            return Task.Run(async () =>
            {
                try
                {
                    var sw = Stopwatch.StartNew();
                    // Asks each adapter to scan, with a 4 second timeout, before the adapters and
                    // their visible networks are read.
                    await ManagedNativeWifi.NativeWifi.ScanNetworksAsync(TimeSpan.FromSeconds(4));
                    List<WlanAdapter> wlanResult = await _wlanAgent.GetWlanResultAsync();
                    sw.Stop();
                    LogUtil.Logger.Info($"Cost {sw.ElapsedMilliseconds}ms to get adapters with NativeWifi.EnumerateInterfaces().");
                    if (wlanResult.Count < 1)
                    {
                        LogUtil.Logger.Warn("no wifi adapter is found");
                        // Thrown so that ScanWiFiNetworks can tell the caller there is no adapter,
                        // rather than that the scan returned nothing.
                        throw new NoWiFiAdapterException();
                    }

                    // Passing the adapters just read keeps the connection check consistent with
                    // the same scan.
                    var connectionInfo = GetCurrentConnectedNetwork(wlanResult);
                    List<AvailableWiFiNetwork> tempWiFiNetworks = new List<AvailableWiFiNetwork>();

                    sw.Reset();
                    sw.Start();

                    // This is a deferred query, so each ToList below runs the filter again over
                    // the same adapter list.
                    var networks = wlanResult.SelectMany(p => p.AvailableNetworks ?? Enumerable.Empty<PayloadTypes.WlanNetwork>()).Where(p => p != null && !string.IsNullOrEmpty(p.Ssid));
                    sw.Stop();
                    LogUtil.Logger.Info($"Cost {sw.ElapsedMilliseconds}ms to scan with specific adapter.");
                    LogUtil.Logger.Info($"Get {networks.ToList().Count} networks");
                    // Clears the stale connected network when nothing is connected now. If the
                    // connected SSID is not in the scan, the earlier value stays.
                    if (connectionInfo == null)
                    {
                        CurrentConnectedNetwork = null;
                    }

                    if (connectionInfo != null && !string.IsNullOrEmpty(connectionInfo.Ssid))
                    {
                        // The connected network goes into the list first, so later deduplication
                        // keeps its entry.
                        foreach (var wlanNetwork in networks.ToList())
                        {
                            if (wlanNetwork.Ssid.ToString().Equals(connectionInfo.Ssid, StringComparison.InvariantCultureIgnoreCase))
                            {
                                CurrentConnectedNetwork = new Network
                                {
                                    Ssid = wlanNetwork.Ssid.ToString(),
                                    InterfaceGuid = wlanNetwork.InterfaceGuid.ToString(),
                                    Assessment = NetSecurityToAssessment(wlanNetwork.AuthenticationAlgorithm, wlanNetwork.CipherAlgorithm)
                                };

                                tempWiFiNetworks.Add(new AvailableWiFiNetwork()
                                {
                                    Ssid = wlanNetwork.Ssid.ToString(),
                                    InterfaceGuid = wlanNetwork.InterfaceGuid.ToString(),
                                    SignalBars = (byte)wlanNetwork.SignalQuality,
                                    AuthenticationType = wlanNetwork.AuthenticationAlgorithm,
                                    EncryptionType = wlanNetwork.CipherAlgorithm,
                                });
                                break;
                            }
                        }
                    }

                    // Adds each remaining SSID once, matched case-sensitively. Entries repeated
                    // across adapters, or on several BSSIDs, keep only their first appearance.
                    networks.ToList().ForEach(availableWiFiNetwork =>
                        {
                            if (tempWiFiNetworks.FirstOrDefault(x => x.Ssid == availableWiFiNetwork.Ssid.ToString()) == null)
                            {
                                tempWiFiNetworks.Add(new AvailableWiFiNetwork()
                                {
                                    Ssid = availableWiFiNetwork.Ssid.ToString(),
                                    InterfaceGuid = availableWiFiNetwork.InterfaceGuid.ToString(),
                                    SignalBars = (byte)availableWiFiNetwork.SignalQuality,
                                    AuthenticationType = availableWiFiNetwork.AuthenticationAlgorithm,
                                    EncryptionType = availableWiFiNetwork.CipherAlgorithm,
                                });
                            }
                        });

                    // The whole list is replaced only after a scan succeeds, so readers never see
                    // a half-built list.
                    AvailableWiFiNetworks = tempWiFiNetworks;

                }
                catch (Exception ex)
                {
                    if (ex is NoWiFiAdapterException)
                    {
                        // Rethrown so that the fault reaches ScanWiFiNetworks through the task.
                        throw ex;
                    }

                    LogUtil.Logger.Error($"exception happened: {ex.Message}");
                }
            });
        }
    }

    /// <summary>
    /// Helpers that wrap a payload and an optional error description in a Response. The error code
    /// is 0 unless the response is built from an exception.
    /// </summary>
    public static class ResponseExtension
    {
        public static Response MakeResponse(string payload, string errDesc = null, int errorCode = 0)
        {
            Response result = new Response()
            {
                Payload = payload,
                ErrorDesc = errDesc,
                ErrorCode = errorCode,
            };

            return result;
        }

        public static Response ToResponse(this string payload, string errDesc = null)
        {
            return MakeResponse(payload, errDesc);
        }

        /// <summary>
        /// The payload is the bool's text form, "True" or "False".
        /// </summary>
        public static Response ToResponse(this bool val, string errDesc = null)
        {
            return MakeResponse(val.ToString(), errDesc);
        }

        /// <summary>
        /// The payload is the JSON that the Serialization base class produces for the value.
        /// </summary>
        public static Response ToResponse<T>(this Serialization<T> val, string errDesc = null)
        {
            return MakeResponse(val.ToJson(), errDesc);
        }

        /// <summary>
        /// Passes the exception's HResult through as the error code and leaves the payload null.
        /// </summary>
        public static Response ToErrResponse(this Exception exception)
        {
            return ResponseExtension.MakeResponse(null, exception.Message, exception.HResult);
        }
    }

    /// <summary>
    /// Carries the Wi-Fi security state before and after a change. Both values are fixed when the
    /// object is constructed.
    /// </summary>
    public class WiFiSecurityStateEventArgs : EventArgs
    {
        public WiFiSecurityStateEventArgs(WiFiSecurityState oldState, WiFiSecurityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public WiFiSecurityState OldState { get; private set; }

        public WiFiSecurityState NewState { get; private set; }
    }
}
