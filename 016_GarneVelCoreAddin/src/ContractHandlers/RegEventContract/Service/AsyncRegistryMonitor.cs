/*
 * Watches one registry key through RegNotifyChangeKeyValue in asynchronous mode, which sets a
 * caller-supplied AutoResetEvent when the key changes. The constructor turns the path's hive name
 * into a real hive and subkey. HKCU and HKCR paths are resolved to the current user's SID under
 * HKEY_USERS, and the monitor subscribes to session logon and unlock so the path is rebuilt later.
 * An asynchronous notification fires only once, so the owner must call RegisterMonitor again after
 * each signal. IsMonitoring tells whether the last attempt to arm the watch succeeded.
 */
using System;
using System.Threading;
using Vanara.PInvoke;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.Impersonate;
using GarneVel.CoreAddin.Entry;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract.Service
{
    public class AsyncRegistryMonitor : IDisposable
    {
        /// <summary>
        /// By default the watch reports subkeys being added or deleted and values being changed.
        /// </summary>
        public Vanara.PInvoke.AdvApi32.RegNotifyChangeFilter MonitorFlags { get; set; } =
            Vanara.PInvoke.AdvApi32.RegNotifyChangeFilter.REG_NOTIFY_CHANGE_NAME | Vanara.PInvoke.AdvApi32.RegNotifyChangeFilter.REG_NOTIFY_CHANGE_LAST_SET;

        /// <summary>
        /// The access mask used to open the key, with the 32-bit or 64-bit registry view chosen in
        /// the constructor.
        /// </summary>
        private readonly Vanara.PInvoke.AdvApi32.REGSAM _flags;
        private readonly AutoResetEvent _notifyEvent;
        private Vanara.PInvoke.Win32Error _openKeyResult;
        private Microsoft.Win32.SafeHandles.SafeRegistryHandle _monitorKey;
        private Vanara.PInvoke.HKEY _registryHive;
        private string _registrySubName;
        private Vanara.PInvoke.Win32Error _regNotifyChangeResult;
        private readonly object _registerLocker = new object();


        public AsyncRegistryMonitor(string name, AutoResetEvent notifyEvent, bool is32BitView = true)
        {
            Name = name;
            _monitorKey = null;
            // Both results start out as failed, so the first Register opens the key.
            _regNotifyChangeResult = Vanara.PInvoke.Win32Error.ERROR_INVALID_HANDLE;
            _openKeyResult = Vanara.PInvoke.Win32Error.ERROR_INVALID_HANDLE;
            _notifyEvent = notifyEvent;
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Uses KEY_READ without subkey enumeration, plus KEY_NOTIFY, which
            // RegNotifyChangeKeyValue requires.
            _flags = Vanara.PInvoke.AdvApi32.REGSAM.KEY_NOTIFY | (Vanara.PInvoke.AdvApi32.REGSAM.KEY_READ & ~Vanara.PInvoke.AdvApi32.REGSAM.KEY_ENUMERATE_SUB_KEYS);
            _flags |= is32BitView ? Vanara.PInvoke.AdvApi32.REGSAM.KEY_WOW64_32KEY : Vanara.PInvoke.AdvApi32.REGSAM.KEY_WOW64_64KEY;
            // Throws ArgumentException if the hive is not supported.
            InitRegistryKey(Name);
        }

        public bool MonitorEnabled { get; set; }

        public string Name { get; set; }

        public bool IsMonitoring { get; private set; }

        public bool NeedRefreshRegPath { get; private set; }

        public bool WatchSubTree { get; set; }

        /// <summary>
        /// The first Subscribe arms the watch on the request's thread while the manager thread,
        /// woken by the new monitor, may be rearming it in EnsureMonitoring: one arms at a time, so
        /// that neither closes or replaces the key handle that the other is arming.
        /// </summary>
        public void RegisterMonitor()
        {
            lock (_registerLocker)
            {
                Register();
            }
        }

        /// <summary>
        /// Does nothing while MonitorEnabled is false, so a disabled monitor is not armed again.
        /// </summary>
        private void Register()
        {
            if (MonitorEnabled)
            {
                // Reset first, so that any failure below leaves IsMonitoring false and the manager
                // thread tries again.
                IsMonitoring = false;

                // Set after a logon or unlock. The per-user path is rebuilt for the new user, and
                // marking the open as failed forces the key to be reopened under the new path.
                if (NeedRefreshRegPath)
                {
                    this.InitRegistryKey(this.Name);
                    NeedRefreshRegPath = false;
                    _openKeyResult = Vanara.PInvoke.Win32Error.ERROR_INVALID_HANDLE;
                }

                // The key is reopened only when the open or the last arm failed; otherwise the
                // existing handle is armed again.
                if (_openKeyResult.Failed || _regNotifyChangeResult.Failed)
                {
                    // The old handle is disposed before the out parameter below replaces it.
                    if (_monitorKey != null && !_monitorKey.IsClosed && !_monitorKey.IsInvalid)
                    {
                        _monitorKey.Dispose();
                        _monitorKey = null;
                    }

                    LogUtil.Logger.Trace("SubKey name: " + this._registrySubName);
                    _openKeyResult = Vanara.PInvoke.AdvApi32.RegOpenKeyEx(
                        _registryHive,
                        this._registrySubName,
                        Vanara.PInvoke.AdvApi32.RegOpenOptions.REG_OPTION_NON_VOLATILE,
                        _flags,
                        out this._monitorKey);
                }

                if (_openKeyResult.Succeeded)
                {
                    // Asynchronous mode returns at once and sets the event on the next change, one
                    // time only.
                    _regNotifyChangeResult =
                        Vanara.PInvoke.AdvApi32.RegNotifyChangeKeyValue(
                            (Vanara.PInvoke.HKEY)_monitorKey,
                            this.WatchSubTree,
                            this.MonitorFlags,
                            (Vanara.PInvoke.HEVENT)this._notifyEvent, true);
                    IsMonitoring = _regNotifyChangeResult.Succeeded;
                }

                // A missing key is not logged, because EnsureMonitoring keeps retrying until the
                // key exists.
                if (!IsMonitoring && _openKeyResult != Vanara.PInvoke.Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    LogUtil.Logger.Warn(
                        $"Failed to start monitor, reason: RegOpen: {_openKeyResult}, RegNotifyChange: {_regNotifyChangeResult}");
                }
            }
        }

        public void Dispose()
        {
            AddinEntry.SessionLogonUnlockEvent -= OnRefreshNeeded;
            this._notifyEvent?.Dispose();
            this._monitorKey?.Dispose();
        }


        /// <summary>
        /// Splits the path on backslashes, takes the first segment as the hive and joins the rest
        /// back together. For example, HKCU\Software\X becomes HKEY_USERS with
        /// &lt;SID&gt;\Software\X, and HKCR\X becomes &lt;SID&gt;_Classes\X.
        /// </summary>
        private void InitRegistryKey(string name)
        {
            var items = name.Split('\\');
            var theRest = string.Join("\\", items, 1, items.Length - 1);
            var hiveName = items[0];
            switch (hiveName)
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                {
                    // The SID is read from WindowsIdentity.GetCurrent inside ImpersonateHelper's
                    // scope, so it belongs to the identity in effect there.
                    using (var _impersonate = new ImpersonateHelper())
                    {
                        using (var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent())
                        {
                            // Removing the handler before adding it keeps a single subscription,
                            // however many times the path is rebuilt.
                            AddinEntry.SessionLogonUnlockEvent -= OnRefreshNeeded;
                            AddinEntry.SessionLogonUnlockEvent += OnRefreshNeeded;
                            // If there is no user SID, the hive and subkey keep whatever values
                            // they already had.
                            if (currentIdentity.User != null)
                            {
                                string userId = currentIdentity.User.Value;
                                this._registryHive = Vanara.PInvoke.HKEY.HKEY_USERS;
                                this._registrySubName = $"{userId}_Classes\\{theRest}";
                            }
                        }

                    }
                    break;
                }

                case "HKEY_CURRENT_USER":
                case "HKCU":
                {
                    using (var _impersonate = new ImpersonateHelper())
                    {
                        using (var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent())
                        {
                            AddinEntry.SessionLogonUnlockEvent -= OnRefreshNeeded;
                            AddinEntry.SessionLogonUnlockEvent += OnRefreshNeeded;
                            if (currentIdentity.User != null)
                            {
                                string userId = currentIdentity.User.Value;
                                this._registryHive = Vanara.PInvoke.HKEY.HKEY_USERS;
                                this._registrySubName = $"{userId}\\{theRest}";
                            }
                        }

                    }

                    break;
                }

                case "HKUS":
                case "HKEY_USERS":
                    this._registryHive = Vanara.PInvoke.HKEY.HKEY_USERS;
                    this._registrySubName = theRest;
                    break;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    this._registryHive = Vanara.PInvoke.HKEY.HKEY_LOCAL_MACHINE;
                    this._registrySubName = theRest;
                    break;
                default:
                    throw new ArgumentException($"The registry hive '{items[0]}' is not supported", "value");
            }

        }

        /// <summary>
        /// Signals the shared event so the manager thread wakes up and calls RefreshAndNotify.
        /// Register then rebuilds the path because of the flag.
        /// </summary>
        private void OnRefreshNeeded(object sender, EventArgs e)
        {
            LogUtil.Logger.Trace("RegMonitor OnRefreshNeeded happened");
            this.NeedRefreshRegPath = true;
            this._notifyEvent.Set();
        }

    }
}
