/*
 * Builds and caches a snapshot of every WLAN interface through the Vanara WlanApi wrappers: each
 * interface's current connection, its visible networks with their BSS entries, and the BSS entries
 * that carry no SSID. Start opens a client session, builds the snapshot, and registers for ACM
 * notifications only if some adapter reports connection info. Once registered, OnNetworkChanged
 * rebuilds the snapshot on scan, connection and interface events. GetWlanBssList reopens the
 * session when it is missing or no longer works, rebuilds on each call only while notifications
 * are off, and returns the cached list. The handle, the callback field, the flag and the list are
 * static state shared by all callers and the notification thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config;
using Evritra.VantageService.Utilities;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.WlanApi;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract
{
    public static class WlanInfoMonitor
    {
        /// <summary>
        /// Guards replacement of _wlanList: UpdateAvailableNetworkList writes under it and
        /// GetWlanBssList reads under it.
        /// </summary>
        private static readonly ReaderWriterLockSlim RwLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Replaced as a whole by each rebuild and never changed in place; it becomes null when
        /// interface enumeration fails.
        /// </summary>
        private static List<WlanAdapter> _wlanList = new List<WlanAdapter>();

        private static SafeHWLANSESSION _clientHandle;
        /// <summary>
        /// Holds the delegate handed to native code so it stays reachable for as long as the
        /// registration may call it.
        /// </summary>
        private static WLAN_NOTIFICATION_CALLBACK _wlanNotificationCallback;
        /// <summary>
        /// True only after a successful notification registration; it decides whether
        /// GetWlanBssList must rebuild the snapshot itself.
        /// </summary>
        private static bool _isMonitorEnabled = false;

        public static void Start()
        {
            // Cleared first so the flag is false whenever the new session does not end up
            // registered.
            _isMonitorEnabled = false;
            InitializeWlanClientHandle();

            UpdateAvailableNetworkList();
            // Registration needs at least one adapter with non-null ConnectionInfo. Otherwise no
            // notifications arrive and every GetWlanBssList call rebuilds the list.
            if (_wlanList?.Any(it => it?.ConnectionInfo != null) == true)
            {
                _isMonitorEnabled = RegisterWlanNotification();
            }
        }

        /// <summary>
        /// Clearing the callback field only after closing the handle means no notification is
        /// still tied to this delegate once it becomes collectable.
        /// </summary>
        public static void Stop()
        {
            _isMonitorEnabled = false;

            // After Stop the handle is null, so the next GetWlanBssList call runs Start again.
            if (_clientHandle != null)
            {
                _clientHandle.Close();
                _clientHandle = null;
            }

            _wlanNotificationCallback = null;
        }

        public static List<WlanAdapter> GetWlanBssList()
        {
            // WlanEnumInterfaces is used here only as a probe: its list is discarded, and a
            // failure means the session is unusable, so Start reopens it.
            if (_clientHandle == null || WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out _).Failed)
            {
                Start();
            }
            else
            {
                // While notifications are registered, OnNetworkChanged keeps the snapshot current,
                // so no rebuild is done here.
                if (!_isMonitorEnabled)
                {
                    UpdateAvailableNetworkList();
                }
            }

            // The read lock covers only reading the field. Callers get the stored list object
            // itself, which later rebuilds replace rather than modify; it may be null.
            RwLock.EnterReadLock();
            using (new DisposeAction(() => { RwLock.ExitReadLock(); }))
            {
                return _wlanList;
            }
        }

        /// <summary>
        /// Called by the native notification mechanism, not by this class's callers, so its rebuild
        /// contends for the same write lock as GetWlanBssList. Notification codes not listed below
        /// are ignored.
        /// </summary>
        private static void OnNetworkChanged(ref WLAN_NOTIFICATION_DATA pNotifyData, IntPtr args)
        {
            switch (pNotifyData.NotificationCode)
            {
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_scan_list_refresh:
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_disconnected:
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_operation_mode_change:
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_connection_complete:
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_interface_arrival:
                case (uint)WLAN_NOTIFICATION_ACM.wlan_notification_acm_interface_removal:
                    LogUtil.Logger.Trace("AvailableNetworkList Refreshed!");
                    UpdateAvailableNetworkList();
                    break;
            }
        }

        private static void InitializeWlanClientHandle()
        {
            try
            {
                // Closes any earlier session first, so repeated Start calls do not leave sessions
                // open.
                if (_clientHandle != null)
                {
                    _clientHandle.Close();
                    _clientHandle = null;
                }

                // Requests client version 2 and discards the negotiated version. On failure
                // _clientHandle stays null.
                var openResult = WlanOpenHandle(2u, IntPtr.Zero, out _, out SafeHWLANSESSION wlanClientHandle);
                if (openResult.Succeeded)
                {
                    _clientHandle = wlanClientHandle;
                }
                else
                {
                    LogUtil.Logger.Warn($"Failed to open WLAN client handle. ErrorCode: {openResult}");
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }
        }

        /// <summary>
        /// Returns true only when the handle is open and registration succeeds. The true argument
        /// asks the service to drop duplicate notifications.
        /// </summary>
        private static bool RegisterWlanNotification()
        {
            if (_clientHandle == null || _clientHandle.IsClosed)
            {
                LogUtil.Logger.Warn("Cannot register notification with an invalid or closed handle.");
                return false;
            }

            // Stored in the static field before registration, so the registered delegate is the
            // one kept alive.
            _wlanNotificationCallback = OnNetworkChanged;
            var registerResult = WlanRegisterNotification(
                    _clientHandle,
                    WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_ACM,
                    true,
                    _wlanNotificationCallback,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    out var _);
            if (registerResult.Succeeded)
            {
                return true;
            }

            LogUtil.Logger.Warn($"Failed to register WLAN notification. ErrorCode: {registerResult}");
            return false;
        }

        /// <summary>
        /// Holds the write lock for the whole rebuild, including every native query, so readers
        /// wait for a complete snapshot. An exception is logged and leaves the previous list in
        /// place, because the field is assigned only at the end. DisposeAction releases the lock on
        /// every path.
        /// </summary>
        private static void UpdateAvailableNetworkList()
        {
            try
            {
                RwLock.EnterWriteLock();
                using (new DisposeAction(() => { RwLock.ExitWriteLock(); }))
                {
                    if (!WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out var interfaceList)
                        .Succeeded)
                    {
                        // A failed enumeration leaves null rather than a stale list.
                        _wlanList = null;
                        return;
                    }

                    var wlanAdapters = new List<WlanAdapter>((int)interfaceList.dwNumberOfItems);

                    foreach (var wlanInterface in interfaceList.InterfaceInfo)
                    {
                        // Each interface triggers three queries, and GetWlanAvailableNetworks
                        // issues one more BSS query per network.
                        var wlanAdapter = new WlanAdapter
                        {
                            InterfaceState = (uint)wlanInterface.isState,
                            InterfaceGuid = wlanInterface.InterfaceGuid,
                            InterfaceDesc = wlanInterface.strInterfaceDescription,
                            ConnectionInfo = GetCurrentWlanConnectionInfo(wlanInterface.InterfaceGuid),
                            AvailableNetworks = GetWlanAvailableNetworks(wlanInterface.InterfaceGuid),
                            HiddenBssEntries = GetHiddenBssEntries(wlanInterface.InterfaceGuid),
                        };

                        wlanAdapters.Add(wlanAdapter);
                    }

                    _wlanList = wlanAdapters;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }
        }

        /// <summary>
        /// Queries the full BSS list with no SSID filter and any BSS type, then keeps only entries
        /// whose SSID renders as empty, strongest RSSI first. Returns null on a failed query, an
        /// empty buffer or an exception.
        /// </summary>
        private static List<WlanBssEntry> GetHiddenBssEntries(Guid wlanInterfaceGuid)
        {
            var bssListResult = WlanGetNetworkBssList(_clientHandle, ref wlanInterfaceGuid, IntPtr.Zero, DOT11_BSS_TYPE.dot11_BSS_type_any, true, IntPtr.Zero, out SafeHWLANMEM pWlanBssList);
            if (bssListResult.Failed)
            {
                LogUtil.Logger.Warn("Failed to get whole BSS list for network;");
                return null;
            }

            try
            {
                if (pWlanBssList.IsInvalid || pWlanBssList.IsClosed)
                {
                    return null;
                }

                var wlanBssEntryList = new List<WlanBssEntry>();

                using (pWlanBssList)
                {
                    var pos = pWlanBssList.DangerousGetHandle();
                    if (pos == IntPtr.Zero)
                    {
                        return null;
                    }

                    // The buffer holds a WLAN_BSS_LIST: two uint fields (total size and item
                    // count) followed by the entry array.
                    var bssList = pos.ToStructure<WLAN_BSS_LIST>();

                    for (var i = 0; i < bssList.dwNumberOfItems; ++i)
                    {
                        var wlanBssEntry = bssList.wlanBssEntries[i];

                        var wlanIeData = new byte[wlanBssEntry.ulIeSize];

                        // ulIeOffset counts from the start of its own entry, so the address is
                        // list start + 8 header bytes + i entry sizes + offset. For example, i =
                        // 2, a 100-byte entry and offset 100 give 8 + 200 + 100 = 308.
                        Marshal.Copy(
                            IntPtr.Add(
                                pos,
                                (int)wlanBssEntry.ulIeOffset + 8 + Marshal.SizeOf<WLAN_BSS_ENTRY>() * i),
                            wlanIeData,
                            0,
                            (int)wlanBssEntry.ulIeSize);

                        // Information-element bytes are copied for every entry, but only entries
                        // with an empty SSID are kept.
                        if (string.IsNullOrEmpty(wlanBssEntry.dot11Ssid.ToString()))
                        {
                            wlanBssEntryList.Add(ToWlanBssEntry(wlanBssEntry, wlanIeData));
                        }
                    }
                }

                // RSSI is in dBm, so descending order puts -40 before -70.
                return wlanBssEntryList.OrderByDescending(it => it.LRssi).ToList();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns null if the native query fails. Otherwise each network is converted together
        /// with its own BSS entries.
        /// </summary>
        private static List<WlanAvailableNetwork> GetWlanAvailableNetworks(Guid wlanInterfaceGuid)
        {
            if (WlanGetAvailableNetworkList(_clientHandle, ref wlanInterfaceGuid, 2u, IntPtr.Zero, out WLAN_AVAILABLE_NETWORK_LIST wlanAvailableNetworkList).Failed)
            {
                LogUtil.Logger.Warn("Failed to get available networks.");
                return null;
            }

            var wlanAvailableNetworks = new List<WlanAvailableNetwork>((int)wlanAvailableNetworkList.dwNumberOfItems);

            foreach (var network in wlanAvailableNetworkList.Network)
            {
                var wlanAvailableNetwork = ToWlanAvailableNetwork(wlanInterfaceGuid, network);
                wlanAvailableNetworks.Add(wlanAvailableNetwork);
            }

            // Networks with the same SSID are grouped and ordered strongest first: "Home" 80, then
            // "Home" 40, then "Office".
            return wlanAvailableNetworks.OrderBy(it => it.Ssid).ThenByDescending(it => it.WlanSignalQuality).ToList();
        }

        /// <summary>
        /// The native phy-type array has a fixed length, so only its first uNumberOfPhyTypes items
        /// are copied.
        /// </summary>
        private static WlanAvailableNetwork ToWlanAvailableNetwork(Guid wlanInterfaceGuid, WLAN_AVAILABLE_NETWORK network)
        {
            return new WlanAvailableNetwork
            {
                StrProfileName = network.strProfileName,
                Ssid = network.dot11Ssid.ToString(),
                Dot11BssType = (byte)network.dot11BssType,
                BNetworkConnectable = network.bNetworkConnectable,
                WlanNotConnectableReason = (uint)network.wlanNotConnectableReason,
                BMorePhyTypes = network.bMorePhyTypes,
                WlanSignalQuality = network.wlanSignalQuality,
                BSecurityEnabled = network.bSecurityEnabled,
                Dot11DefaultAuthAlgorithm = (uint)network.dot11DefaultAuthAlgorithm,
                DwFlags = (uint)network.dwFlags,
                UNumberOfBssids = network.uNumberOfBssids,
                Dot11DefaultCipherAlgorithm = (uint)network.dot11DefaultCipherAlgorithm,
                BssEntries = GetWlanBssEntries(wlanInterfaceGuid, network),
                Dot11PhyTypes = network.dot11PhyTypes.Take((int)network.uNumberOfPhyTypes).Select(t => (uint)t).ToArray(),
            };
        }

        /// <summary>
        /// Filters the BSS query by this network's SSID, BSS type and security flag. Returns null
        /// for an empty SSID (those entries come from GetHiddenBssEntries), a failed query or an
        /// unusable buffer.
        /// </summary>
        private static List<WlanBssEntry> GetWlanBssEntries(Guid wlanInterfaceGuid, WLAN_AVAILABLE_NETWORK network)
        {
            if (string.IsNullOrEmpty(network.dot11Ssid.ToString()))
            {
                return null;
            }

            var bssListResult = WlanGetNetworkBssList(_clientHandle, ref wlanInterfaceGuid, ref network.dot11Ssid, network.dot11BssType, network.bSecurityEnabled, IntPtr.Zero, out SafeHWLANMEM pWlanBssList);
            if (bssListResult.Failed)
            {
                LogUtil.Logger.Warn($"Failed to get BSS list for network: {network.dot11Ssid}");
                return null;
            }

            if (pWlanBssList.IsInvalid || pWlanBssList.IsClosed)
            {
                return null;
            }

            // uNumberOfBssids is only a capacity hint; the loop follows the item count in the
            // returned buffer.
            var wlanBssEntryList = new List<WlanBssEntry>((int)network.uNumberOfBssids);

            using (pWlanBssList)
            {
                var pos = pWlanBssList.DangerousGetHandle();
                if (pos == IntPtr.Zero)
                {
                    return null;
                }

                // The first uint is the buffer's total size. A buffer smaller than the list
                // structure is rejected, and a valid size is passed on so the variable-length
                // entry array can be read.
                var dataSize = pos.ToStructure<uint>();
                if (dataSize < Marshal.SizeOf<WLAN_BSS_LIST>())
                {
                    return null;
                }

                var bssList = pos.ToStructure<WLAN_BSS_LIST>((SizeT)dataSize);

                for (var i = 0; i < bssList.dwNumberOfItems; ++i)
                {
                    var wlanBssEntry = bssList.wlanBssEntries[i];

                    var wlanIeData = new byte[wlanBssEntry.ulIeSize];

                    // Same address arithmetic as in GetHiddenBssEntries: header, then i entries,
                    // then the entry's IE offset.
                    Marshal.Copy(
                        IntPtr.Add(
                            pos,
                            (int)wlanBssEntry.ulIeOffset + 8 + Marshal.SizeOf<WLAN_BSS_ENTRY>() * i),
                        wlanIeData,
                        0,
                        (int)wlanBssEntry.ulIeSize);

                    // Unlike the hidden-entry path, every entry is kept here.
                    wlanBssEntryList.Add(ToWlanBssEntry(wlanBssEntry, wlanIeData));
                }
            }

            return wlanBssEntryList.OrderByDescending(it => it.LRssi).ToList();
        }

        /// <summary>
        /// BitConverter.ToString formats the BSSID as dash-separated hex pairs, such as
        /// "00-1A-2B-3C-4D-5E". The fixed-size rate array is cut to uRateSetLength.
        /// </summary>
        private static WlanBssEntry ToWlanBssEntry(WLAN_BSS_ENTRY bssEntry, byte[] ie)
        {
            return new WlanBssEntry
            {
                UPhyId = bssEntry.uPhyId,
                UcDot11MacAddress = BitConverter.ToString(bssEntry.dot11Bssid.ucDot11MacAddress),
                Dot11BssType = (byte)bssEntry.dot11BssType,
                Dot11BssPhyType = (uint)bssEntry.dot11BssPhyType,
                LRssi = bssEntry.lRssi,
                ULinkQuality = bssEntry.uLinkQuality,
                BInRegDomain = bssEntry.bInRegDomain,
                UsBeaconPeriod = bssEntry.usBeaconPeriod,
                UllTimestamp = bssEntry.ullTimestamp,
                UllHostTimestamp = bssEntry.ullHostTimestamp,
                UsCapabilityInformation = bssEntry.usCapabilityInformation,
                UlChCenterFrequency = bssEntry.ulChCenterFrequency,
                WlanRateSet = bssEntry.wlanRateSet.usRateSet.Take((int)bssEntry.wlanRateSet.uRateSetLength).ToArray(),
                InformationElements = ie,
            };
        }

        /// <summary>
        /// Returns null when the query fails or the buffer is unusable. With any other opcode value
        /// type it returns an empty WlanConnectionInfo, which still counts as connection info in
        /// Start's registration check.
        /// </summary>
        private static WlanConnectionInfo GetCurrentWlanConnectionInfo(Guid wlanInterfaceGuid)
        {
            var queryResult = WlanQueryInterface(_clientHandle, ref wlanInterfaceGuid, WLAN_INTF_OPCODE.wlan_intf_opcode_current_connection, IntPtr.Zero, out _, out var wlanConnectionAttributes, out var opCode);
            if (!queryResult.Succeeded)
            {
                return null;
            }

            if (wlanConnectionAttributes.IsInvalid || wlanConnectionAttributes.IsClosed)
            {
                return null;
            }

            var wlanConnectionInfo = new WlanConnectionInfo();

            using (wlanConnectionAttributes)
            {
                // The attributes are parsed only when the opcode value type is query-only.
                if (opCode == WLAN_OPCODE_VALUE_TYPE.wlan_opcode_value_type_query_only)
                {
                    var pos = wlanConnectionAttributes.DangerousGetHandle();
                    if (pos == IntPtr.Zero)
                    {
                        return null;
                    }

                    var currentConnection = pos.ToStructure<WLAN_CONNECTION_ATTRIBUTES>();
                    wlanConnectionInfo = ToWlanConnectionInfo(currentConnection);
                }
            }

            return wlanConnectionInfo;
        }

        private static WlanConnectionInfo ToWlanConnectionInfo(WLAN_CONNECTION_ATTRIBUTES currentConnection)
        {
            return new WlanConnectionInfo
            {
                StrProfileName = currentConnection.strProfileName,
                Ssid = currentConnection.wlanAssociationAttributes.dot11Ssid.ToString(),
                UcDot11MacAddress = BitConverter.ToString(currentConnection.wlanAssociationAttributes.dot11Bssid.ucDot11MacAddress),
                BSecurityEnabled = currentConnection.wlanSecurityAttributes.bSecurityEnabled,
                BOneXEnabled = currentConnection.wlanSecurityAttributes.bOneXEnabled,
                Dot11AuthAlgorithm = (uint)currentConnection.wlanSecurityAttributes.dot11AuthAlgorithm,
                Dot11CipherAlgorithm = (uint)currentConnection.wlanSecurityAttributes.dot11CipherAlgorithm,
                Dot11BssType = (byte)currentConnection.wlanAssociationAttributes.dot11BssType,
                Dot11BssPhyType = (uint)currentConnection.wlanAssociationAttributes.dot11PhyType,
                UDot11PhyIndex = currentConnection.wlanAssociationAttributes.uDot11PhyIndex,
                WlanSignalQuality = currentConnection.wlanAssociationAttributes.wlanSignalQuality,
                UlRxRate = currentConnection.wlanAssociationAttributes.ulRxRate,
                TxRate = currentConnection.wlanAssociationAttributes.ulTxRate,
            };
        }
    }
}
