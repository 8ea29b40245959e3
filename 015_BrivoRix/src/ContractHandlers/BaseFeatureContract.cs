/*
 * Stores and serves a feature's settings of type TSettings, and tracks its on/off state, all
 * through IStorage under the contract's Name. The constructor registers the Get-Config and
 * Set-Config request handlers and subscribes ResetModes to the adaptive-modes-disabled event. It
 * then loads Settings, writing defaults when storage holds none, and loads Metrics. State changes
 * pass through a LimitationQueue whose action is Enable, which records start ticks or a duration
 * and sends telemetry. Subclasses supply the defaults, the deserializer and the rule in
 * ModifySettings that decides whether new settings get saved.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using MetricsExtension = BrivoRix.PayloadTypes.V2.FeatureMetrics;
using static Evritra.VantageService.Utilities.LogUtil.Logger;

namespace BrivoRix.ContractHandlers
{
    public abstract class BaseFeatureContract<TSettings> : BaseContract, ILinkageFeature
        where TSettings : Serialization<TSettings>
    {
        public BaseFeatureContract(SmartModesFeature feature, IStorage storage)
            : base(feature)
        {
            _feature = feature;
            Storage = storage;
            // The queue gets a reader for the stored state under Name, defaulting to false, and
            // Enable as the action it runs; Enabled reports the queue's Current value.
            _limitationQueue = new LimitationQueue<bool>(
                () => Storage.GetState(Name, false),
                Enable);

            Register("Get-Config", GetConfig);

            Register("Set-Config", SetConfig);

            // When adaptive modes are disabled, ResetModes restores the default settings, saves
            // them and switches the feature off.
            AdaptiveModesEnvironment.OnAdaptiveModesDisabled += ResetModes;

            // This must run after Storage is assigned, because GetConfig reads from and may write
            // to it.
            Settings = GetConfig();

            Metrics = GetMetrics();
        }

        protected abstract string MetricsName { get; }

        public bool Enabled => _limitationQueue.Current;

        protected IStorage Storage { get; }

        protected TSettings Settings { get; private set; }

        protected MetricsExtension Metrics { get; }

        protected virtual bool IsEnableUnsafe { get; }
    
        protected abstract TSettings SettingsDeserialize(string source);
    
        protected abstract bool ModifySettings(TSettings newSettings, ref TSettings oldSettings, string clientId,
            ref bool stopDefaultScan);


        /// <summary>
        /// The request arguments are ignored; the reply is always the in-memory Settings serialized
        /// to JSON.
        /// </summary>
        public Response GetConfig(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            return new Response
            {
                Payload = Settings.ToJson()
            };
        }

        public void SetState(bool value)
        {
            // Requests to enable can be turned into a disable below; requests to disable pass
            // through unchanged.
            var appliedValue = value;
            
            // IsEnableUnsafe is false unless the feature overrides it, as AutoPromptVPN does;
            // SsidFencing does not.
            if (appliedValue && IsEnableUnsafe && NetworkIsSafeManager.IsNetworkSafety)
            {
                appliedValue = false;
            }
            
            // The state is logged and persisted only when Enqueue returns true, but Wait is called
            // in every case.
            if (_limitationQueue.Enqueue(appliedValue, false))
            {
                Debug($"in SetModeState feature - {_feature} - value - {appliedValue}");

                Storage.SetState(Name, appliedValue);
            }

            _limitationQueue.Wait();
        }


        public Response SetConfig(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            // An empty or null payload returns error 404 without deserializing or changing
            // anything.
            if (string.IsNullOrEmpty(payload)) return new Response
            {
                ErrorCode = 404
            };
            var oldSettings = Settings;
            var newSettings = SettingsDeserialize(payload);
            // ModifySettings decides whether anything is saved; SaveConfig writes Settings, and
            // the reply echoes Settings as it stands after the call.
            if (ModifySettings(newSettings, ref oldSettings, clientId, ref stopDefaultScan))
            {
                SaveConfig();
            }

            return new Response
            {
                Payload = Settings.ToJson()
            };
        }

        protected virtual void Enable(bool enable)
        {
            // On enable, Metrics.Start records the current UTC ticks. On disable, the duration
            // since Start goes into the telemetry and Start is cleared. Either way, the metrics
            // are stored and an On or Off event is sent.
            var telemetry = new TelemetryModel
            {
                FeatureName = MetricsName,
                Value = enable ? "On" : "Off"
            };

            if (enable)
            {
                Metrics.Start = DateTime.UtcNow.Ticks;
            }
            else
            {
                telemetry.Duration = TelemetryHelper.GetDuration(Metrics.Start);
                Metrics.Start = null;
            }

            Storage.SetMetrics(Name, Metrics);
            TelemetryHelper.SendTelemetry(telemetry);
        }

        /// <summary>
        /// The default returns the settings unchanged and reports no change; an override can return
        /// other settings and true to have them stored.
        /// </summary>
        protected virtual bool ExtendSettings(TSettings current, out TSettings last)
        {
            last = current;

            return false;
        }

        protected void SaveConfig()
        {
            Storage.SetConfig(Name, Settings);
        }
        
        /// <summary>
        /// Example: when storage has nothing, defaults are built and doSave is set, so they are
        /// written even though ExtendSettings returns false. When a stored value exists and
        /// ExtendSettings returns false, nothing is written.
        /// </summary>
        protected TSettings GetConfig()
        {
            var doSave = false;
            if (!Storage.GetConfig<TSettings>(Name, out var current) ||
                current == null)
            {
                current = GetDefaultSettings();
                doSave = true;
            }
            if (ExtendSettings(current, out var last) || doSave)
            {
                // Note that the value stored and returned is last from ExtendSettings.
                Storage.SetConfig(Name, last);
            }

            return last;
        }
        
        protected abstract TSettings GetDefaultSettings();

        protected MetricsExtension GetMetrics()
        {
            // A new metrics object is not stored here; it is first written when Enable runs.
            if (!Storage.GetMetrics(Name, out MetricsExtension metrics))
            {
                metrics = new MetricsExtension();
            }

            return metrics;
        }

        private void ResetModes()
        {
            Settings = GetDefaultSettings();
            SaveConfig();
            SetState(false);
        }

        private readonly SmartModesFeature _feature;
        private readonly LimitationQueue<bool> _limitationQueue;
    }
}
