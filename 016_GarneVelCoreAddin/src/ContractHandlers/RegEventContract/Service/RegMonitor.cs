/*
 * Tracks one registry key and view for any number of subscribers. It reference-counts each value
 * name and keeps the last value seen for each. It owns the AutoResetEvent that
 * AsyncRegistryMonitor sets and RegMonitorManager waits on. On each signal, RefreshAndNotify arms
 * the watch again. A background task then compares each tracked value with its stored copy and
 * fires RegistryChangeEvent through the event hub and locally when they differ. An empty value
 * name turns on subtree watching and always fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract.Service
{
    public class RegMonitor : IDisposable
    {
        /// <summary>
        /// Shared by all instances; replacing it changes where every monitor reads values from.
        /// </summary>
        public static IRegistryQuery Registry { get; set; } = Evritra.VantageService.Utilities.DeviceInformation.Device.Registry;

        /// <summary>
        /// Keyed by value name, holding the data as last read. This is the baseline the change
        /// check compares against.
        /// </summary>
        private readonly Dictionary<string, string> _previousValues = new Dictionary<string, string>();
        private readonly AsyncRegistryMonitor _registryMonitor;
        /// <summary>
        /// The total number of subscriptions across all names. _referenceDictionary keeps the count
        /// for each name.
        /// </summary>
        private int _referenceCount = 0;
        private readonly Dictionary<string, int> _referenceDictionary = new Dictionary<string, int>();
        private readonly object _locker = new object();
        public RegMonitor(string regPath, bool is64BitView)
        {
            this.RegPath = regPath;
            this.Is64BitView = is64BitView;
            this.NotifyEvent = new AutoResetEvent(false);
            // AsyncRegistryMonitor takes a 32-bit flag, hence the negation.
            this._registryMonitor = new AsyncRegistryMonitor(regPath, this.NotifyEvent, !is64BitView);
        }


        public string RegPath { get; }
        public bool Is64BitView { get; }

        public event EventHandler<string> RegistryChangeEvent;

        public AutoResetEvent NotifyEvent { get; }

        /// <summary>
        /// Takes a fresh baseline of the value on every call, even for names already tracked.
        /// Returns the new total: Subscribe("A"), Subscribe("A"), Subscribe("B") return 1, 2 and 3,
        /// with A at 2 and B at 1.
        /// </summary>
        public int Subscribe(string valueName)
        {
            lock (_locker)
            {
                _previousValues[valueName] = Registry.QueryValue(this.RegPath, valueName, this.Is64BitView);
                if (!_referenceDictionary.ContainsKey(valueName))
                {
                    _referenceDictionary[valueName] = 0;
                }
                _referenceDictionary[valueName]++;
                if (valueName == string.Empty)
                {
                    this._registryMonitor.WatchSubTree = true;
                }

                // The first subscription turns the watch on and arms it at once.
                if (!_registryMonitor.MonitorEnabled)
                {
                    _registryMonitor.MonitorEnabled = true;
                    RefreshAndNotify();
                }

                _referenceCount++;
                return _referenceCount;
            }
        }

        /// <summary>
        /// The total goes down even for names that were never subscribed. It stops at 0, and at 0
        /// the watch is disabled, so Register no longer arms it again.
        /// </summary>
        public int Unsubscribe(string valueName)
        {
            lock (_locker)
            {
                _referenceCount--;
                if (_referenceDictionary.ContainsKey(valueName))
                {
                    _referenceDictionary[valueName]--;
                    if (_referenceDictionary[valueName] <= 0)
                    {
                        _referenceDictionary.Remove(valueName);
                        _previousValues.Remove(valueName);
                    }
                }

                if (_referenceCount <= 0)
                {
                    _referenceCount = 0;
                    _registryMonitor.MonitorEnabled = false;
                }

                return _referenceCount;
            }
        }

        /// <summary>
        /// Called by the manager thread on every loop. It arms again any watch that failed, for
        /// example because the key did not exist yet. Once the watch recovers, it compares values,
        /// because changes made in between raised no signal.
        /// </summary>
        public void EnsureMonitoring()
        {
            try
            {
                if (this._registryMonitor.MonitorEnabled && !this._registryMonitor.IsMonitoring)
                {
                    LogUtil.Logger.Trace("some registry monitor are not monitoring: " + this.RegPath);
                    this._registryMonitor.RegisterMonitor();
                    if (this._registryMonitor.IsMonitoring)
                    {
                        LogUtil.Logger.Trace("some registry monitor resume monitoring: " + this.RegPath);
                        this.FireRegistryChangeEvents();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Exception while monitor not monitoring keys. error massage: {e}");
            }
        }

        /// <summary>
        /// The watch is armed before values are read, so a change made after the read still sets
        /// the event.
        /// </summary>
        public void RefreshAndNotify()
        {
            this._registryMonitor.RegisterMonitor();
            this.FireRegistryChangeEvents();
        }

        public void Dispose()
        {
            this._registryMonitor?.Dispose();
            this.NotifyEvent?.Dispose();
        }

        private void FireRegistryChangeEvents()
        {
            // Runs on a task so the manager thread does not block on the delay or on the registry
            // reads.
            Task.Run(() =>
            {
                try
                {
                    // This is the same lock Subscribe and Unsubscribe use, and the sleep happens
                    // inside it, so they wait out the delay.
                    lock (_locker)
                    {
                        // Gives a burst of writes time to finish before the values are read.
                        Thread.Sleep(GetMsDelay()); 
                        // Iterates over a copy, because the loop updates entries in the
                        // dictionary.
                        foreach (var previousValue in _previousValues.ToArray())
                        {
                            var currentValue = Registry.QueryValue(this.RegPath, previousValue.Key, this.Is64BitView);
                            LogUtil.Logger.Warn($"Registry change event happened! valueName:{previousValue.Key}, oldValue:{previousValue.Value}, new value:{currentValue}.");
                            // When running as SYSTEM, a null value is skipped, and its baseline is
                            // left as it was.
                            if (currentValue == null && this.IsSystemUser())
                            {
                                continue;
                            }

                            // An empty name stands for subtree watching, whose changes may not
                            // show in that value, so it fires every time.
                            if (!Equals(currentValue, previousValue.Value) || previousValue.Key == string.Empty)
                            {
                                EventHelper.FireCustomEvent(new Event { Name = "RegistryChangeEvent", EventArgs = new RegistryChangeEventArgs() { Is32BitView = !this.Is64BitView, KeyPath = this.RegPath, ValueName = previousValue.Key, OldValue = previousValue.Value, NewValue = currentValue }.ToJson() });
                                _previousValues[previousValue.Key] = currentValue; // update
                                this.RegistryChangeEvent?.Invoke(this, this.RegPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Warn(ex.Message);
                }
            });
        }

        /// <summary>
        /// Uses the cloud setting RegistryChangeEventDelayMs if it parses as an integer; otherwise
        /// waits 10 ms.
        /// </summary>
        private int GetMsDelay()
        {
            try
            {
                string cloudSetting;
                int delayMs;
                if (Evritra.VantageService.Utilities.Addin.AddinEnvironment.CloudSettings.TryGetValue("RegistryChangeEventDelayMs", out cloudSetting) && int.TryParse(cloudSetting, out delayMs))
                {
                    return delayMs;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }

            return 10;
        }

        private bool IsSystemUser()
        {
            using (var impersonate = new ImpersonateHelper())
            {
                using (var currentIdentity = WindowsIdentity.GetCurrent())
                {
                    return currentIdentity.IsSystem;
                }
            }
        }
    }
}
