/*
 * Decides whether a message may be shown during the quiet period after a machine's first run, by
 * capping how many counted messages each association app gets in that window. Settings come once
 * from the add-in's cloud settings and the first-run time comes once from machine information,
 * both read in the private constructor behind a lazy singleton. Evaluate runs a chain of early
 * Pass checks, then compares displayed history plus a SmartShare registry flag against the cap.
 * When the cap is reached, it writes a per-association "fully booked" registry value. The Set and
 * CalculateAndUpdate methods rewrite that value when the feature switch or the counted inputs
 * change.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using GenericMessagingAddin.Shared.Utilities.Patterns;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Shared;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using GenericMessagingAddin.Services.Repositories.Messages;
using Newtonsoft.Json;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Shared.Settings;

namespace GenericMessagingAddin.Services.Evaluation
{
    /// <summary>
    /// One shared instance is reached through GetInstance; callers never construct it.
    /// </summary>
    public class OOBEQuietPeriodAgent
    {
        /// <summary>
        /// Evaluate returns Unknown with every Pass and with Fail results caused by bad input or
        /// exceptions; ExceedMaxAllowedNumber is returned only when the cap is reached.
        /// </summary>
        public enum ReasonType
        {
            /// <summary>
            /// Unknown reason
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// The number of messages that the user received after installation exceeds the maximum allowed number.
            /// </summary>
            ExceedMaxAllowedNumber = 1
        }

        /// <summary>
        /// Immutable pair returned by Evaluate: the overall verdict and, for a Fail caused by the
        /// cap, the reason.
        /// </summary>
        public class OOBEQuietPeriodResult
        {
            public OOBEQuietPeriodResult(EvaluationResult result, ReasonType reason)
            {
                OverallResult = result;
                Reason = reason;
            }

            public EvaluationResult OverallResult { get; }
            public ReasonType Reason { get; }
        }

        #region temp settings
        /// <summary>
        /// Deserialized from the JSON string stored under the "OOBEQuietPeriodMessageSettings"
        /// cloud setting; the private setters are filled by the JSON attributes.
        /// </summary>
        private class OOBEQuietPeriodMessageSettings : SerializeUtil.Serialization<OOBEQuietPeriodMessageSettings>
        {
            /// <summary>
            /// Keyed by association app id; each array lists message ids that bypass the cap.
            /// CalculateAndUpdateAllFullBookedFlag also uses these keys as its list of
            /// associations.
            /// </summary>
            [JsonProperty("MessageIdsAllowed")]
            public Dictionary<string, Guid[]> MessageIdsAllowed { get; private set; }

            [JsonProperty("ExcludedCategory")]
            public string[] ExcludedCategory { get; private set; }

            /// <summary>
            /// Length of the quiet period in days; Evaluate passes everything once more than this
            /// many days have elapsed since first run.
            /// </summary>
            [JsonProperty("MaxOOBEQuietPeriodDays")]
            public int MaxOOBEQuietPeriodDays { get; private set; }

            /// <summary>
            /// Cap compared with "&gt;=": with 5, a fifth message is still allowed when 4 have been
            /// counted, and it is refused once 5 are counted.
            /// </summary>
            [JsonProperty("MaxAllowedNumber")]
            public int MaxAllowedNumber { get; private set; }

            /// <summary>
            /// Per-association default for the feature switch, used when no stored setting exists
            /// or it cannot be parsed; associations missing here default to true.
            /// </summary>
            [JsonProperty("DefaultEnabled")]
            public Dictionary<string, bool> DefaultEnabled { get; private set; }

            /// <summary>
            /// Per-association support switch read by IsSupported; associations missing here count
            /// as supported.
            /// </summary>
            [JsonProperty("Supported")]
            public Dictionary<string, bool> Supported { get; private set; }
        }
        #endregion
        #region private
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the constructor once, even with concurrent
        /// callers of GetInstance.
        /// </summary>
        private static readonly Lazy<OOBEQuietPeriodAgent> Instance = new Lazy<OOBEQuietPeriodAgent>(() => new OOBEQuietPeriodAgent());
        
        private readonly IMessageTransactionAgent _transactionAgent;
        private readonly IMachineInformationAgent _machineInformationAgent;
        private readonly ISettingsAgent _settingsAgent;
        /// <summary>
        /// Stays null if the cloud setting is absent, blank or fails to parse; Evaluate then
        /// returns Fail for every message.
        /// </summary>
        private OOBEQuietPeriodMessageSettings _oobeQuietPeriodMessageSettings;
        /// <summary>
        /// Captured once at construction, so the quiet period is measured from the first run time
        /// read then, or from construction time if that read failed.
        /// </summary>
        private DateTimeOffset _oobeDateTime;
        private const string GMARegistryKeyPath = "HKEY_CURRENT_USER\\Software\\Evritra\\VantageService\\AddinData\\GenericMessagingAddin";
        /// <summary>
        /// Base registry value name; the consumer association uses it as is, and any other
        /// association gets "_" plus its app id appended.
        /// </summary>
        private const string FullBookedKeyName = "SlotsOf30DaysOOBEFullyBooked";

        // SmartShare related
        private const string SmartShareRegistryKeyPath = "HKEY_CURRENT_USER\\Software\\Evritra\\VantageService\\Routes\\Capability\\smartshare";
        /// <summary>
        /// A value of 1 under this name adds one message to every association's count.
        /// </summary>
        private const string SmartShareToastKeyName = "SmartShareToast";

        // consumer
        private const string ConsumerAssociatedAppId = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        /// <summary>
        /// Key under which the per-association feature switch is stored through the settings agent,
        /// as "True" or "False".
        /// </summary>
        private const string LimitControlKey = "OOBE30DaysLimit5ToastEnabled";

        public static OOBEQuietPeriodAgent GetInstance()
        {
            return Instance.Value;
        }
        /// <summary>
        /// Services must be resolved before InitializeSettings and GetOOBETime run, because
        /// GetOOBETime calls the machine information agent.
        /// </summary>
        private OOBEQuietPeriodAgent()
        {
            var container = InstanceContainer.GetInstance();
            _transactionAgent = container.Resolve<IMessageTransactionAgent>();
            _machineInformationAgent = container.Resolve<IMachineInformationAgent>();
            _settingsAgent = container.Resolve<ISettingsAgent>();
            InitializeSettings();
            _oobeDateTime = GetOOBETime();
        }

        /// <summary>
        /// Returns the configured flag for the association, or true when settings, the map or the
        /// key are missing, or when reading throws.
        /// </summary>
        public bool IsSupported(string associationAppId)
        {
            try
            {
                if (_oobeQuietPeriodMessageSettings != null &&
                    _oobeQuietPeriodMessageSettings.Supported != null &&
                    _oobeQuietPeriodMessageSettings.Supported.ContainsKey(associationAppId))
                {
                    return _oobeQuietPeriodMessageSettings.Supported[associationAppId];
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: IsSupported failed for exception: {ex.Message}");
            }
            return true; // by default supported
        }

        /// <summary>
        /// check if OOBE Quiet Period Toast Limit feature is supported and enabled
        /// </summary>
        /// <param name="associationAppId"></param>
        /// <returns></returns>
        public bool IsOobeQuietPeriodToastLimitStateEnabled(string associationAppId)
        {
            // The default is read first so that every exit path, including the catch, can fall
            // back to it.
            var defaultValue = GetDefaultEnabledSetting(associationAppId);
            try
            {
                var settings = _settingsAgent.GetSettings(associationAppId, LimitControlKey);
                if (!settings.Any())
                {
                    return defaultValue;//if not set, returned the default settings.
                }
                var setting = settings.First();
                // bool.TryParse ignores case, so values saved with bool.ToString()
                // ("True"/"False") round-trip; any other text falls back to the default.
                if (!bool.TryParse(setting.Value, out var limitEnabled))
                {
                    // is not in correct format, cannot convert to bool
                    // return default settings
                    return defaultValue;
                }
                return limitEnabled;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: IsOobeQuietPeriodToastLimitStateEnabled failed for exception: {ex.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// set the OOBE Quiet Period Toast Limit state for association app, it could be called outside the Add-in
        /// if association app is updated
        /// </summary>
        /// <param name="associationAppId"> association app id</param>
        /// <param name="enabled"> if OOBE Quiet Period Toast Limit is enabled or not.</param>
        /// <returns></returns>
        public bool SetOobeQuietPeriodToastLimitState(string associationAppId, bool enabled)
        {
            try
            {
                // An unsupported association gets its flag cleared and the switch is not saved, so
                // the method returns false.
                if (!IsSupported(associationAppId))
                {
                    LogUtil.Logger.Info($"OOBE Quiet Period Toast Limit function is not supported for associationAppId: {associationAppId}");
                    // if this function is not supported, we calculate and update the full booked flag directly as False
                    RecordFullBookedFlag(associationAppId, 0);
                    return false;// cannot set
                }

                // if enable, we need to recalculate the already fully booked
                // if disable, we need to reset the already fully booked
                if (enabled)
                {
                    // Counting uses the same rule as Evaluate: displayed messages of this
                    // association, minus whitelisted ones and excluded categories, plus one when
                    // the SmartShare toast value is 1.
                    int count = GetDisplayMessageCountExcludingWhitelist(associationAppId) + GetSmartShareMessageNumber();
                    RecordFullBookedFlag(associationAppId, _oobeQuietPeriodMessageSettings != null && count >= _oobeQuietPeriodMessageSettings.MaxAllowedNumber ? 1 : 0);
                }
                else
                {
                    // reset already fully booked
                    RecordFullBookedFlag(associationAppId, 0);
                }
                LogUtil.Logger.Info($"Setting OOBE Quiet Period Toast Limit State: {enabled} for associationAppId: {associationAppId}");
                // The registry flag has already been rewritten at this point, so it reflects the
                // new state even if saving the switch returns false.
                return _settingsAgent.SaveSettings(new SettingsItem(associationAppId, LimitControlKey, enabled.ToString()));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: SetOobeQuietPeriodToastLimitState failed for exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks run from cheap configuration tests to registry and history reads, and the first
        /// one that decides returns. Any exception ends in Fail with Unknown.
        /// </summary>
        public OOBEQuietPeriodResult Evaluate(Model.Message message)
        {
            try
            {
                // A null message or missing settings or services is a Fail, not a Pass, so missing
                // configuration blocks messages.
                if (message == null || _oobeQuietPeriodMessageSettings == null
                    || _machineInformationAgent == null || _transactionAgent == null)
                {
                    LogUtil.Logger.Info("Evaluation failed due to parameter errors.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Fail, ReasonType.Unknown);
                }
                // Elapsed time since first run. With a 30-day setting, 30.5 days elapsed passes,
                // while exactly 30.0 is still inside the quiet period.
                var OOBEDays = DateTimeOffset.Now - _oobeDateTime;
                if (OOBEDays.TotalDays > _oobeQuietPeriodMessageSettings.MaxOOBEQuietPeriodDays)
                {
                    LogUtil.Logger.Info($"Evaluate passed since OOBE days is {OOBEDays.TotalDays}.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
                }
                // FirstOrDefault yields Guid.Empty when the id is absent, so a match is recognised
                // by a non-empty result; a message whose own id is Guid.Empty therefore never
                // counts as whitelisted.
                if (_oobeQuietPeriodMessageSettings.MessageIdsAllowed.ContainsKey(message.Association) &&
                    _oobeQuietPeriodMessageSettings.MessageIdsAllowed[message.Association].FirstOrDefault(x => x == message.Id) != Guid.Empty)
                {
                    LogUtil.Logger.Info($"Evaluate passed since message {message.Id.ToString()} is in white list.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
                }

                // Evaluate tests the message's Category here, while counting tests each history
                // item's PreferenceType against the same excluded list.
                if (IsExcludedCategory(message.Category))
                {
                    LogUtil.Logger.Info($"Evaluation Pass because the message category {message.Category} is excluded.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
                }

                if (!IsSupported(message.Association))
                {
                    LogUtil.Logger.Info($"Evaluate passed, OOBE Quiet Period Toast Limit function is not supported for associationAppId: {message.Association}");
                    return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
                }
                // The switch check runs only after the support check, so an unsupported
                // association passes without reading stored settings.
                if (!IsOobeQuietPeriodToastLimitStateEnabled(message.Association))
                {
                    LogUtil.Logger.Info($"Evaluate passed since the feature is disabled.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
                }

                // check if the full booked flag is already set
                if (IsAlreadyFullyBooked(message.Association))
                {
                    // A flag already set short-circuits the history count; it stays set until
                    // SetOobeQuietPeriodToastLimitState or CalculateAndUpdateFullBookedFlag
                    // recomputes it.
                    LogUtil.Logger.Info($"Evaluation failed because the message count exceeds  {_oobeQuietPeriodMessageSettings.MaxAllowedNumber}.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Fail, ReasonType.ExceedMaxAllowedNumber);
                }

                // Example with a cap of 5: 4 counted displays and a SmartShare value of 1 give 5,
                // which is >= 5, so the message fails and the flag is written.
                var displayMsgsCount = GetDisplayMessageCountExcludingWhitelist(message.Association);
                if (displayMsgsCount + GetSmartShareMessageNumber() >= _oobeQuietPeriodMessageSettings.MaxAllowedNumber)
                {
                    // Evaluate only ever sets the flag to 1; clearing it is left to the Set and
                    // CalculateAndUpdate methods.
                    RecordFullBookedFlag(message.Association, 1);
                    LogUtil.Logger.Info($"Evaluation failed because the message count exceeds  {_oobeQuietPeriodMessageSettings.MaxAllowedNumber}.");
                    return new OOBEQuietPeriodResult(EvaluationResult.Fail, ReasonType.ExceedMaxAllowedNumber); // fails if exceeds the maximum number
                }
                LogUtil.Logger.Info($"Evaluation passed because the message count is less than {_oobeQuietPeriodMessageSettings.MaxAllowedNumber}.");
                return new OOBEQuietPeriodResult(EvaluationResult.Pass, ReasonType.Unknown);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: Evaluate failed for exception: {ex.Message}");
            }
            // Reached only when an exception was caught, giving Fail with Unknown.
            return new OOBEQuietPeriodResult(EvaluationResult.Fail, ReasonType.Unknown); // failed by defult
        }

        /// <summary>
        /// Update the full booked flag to the registry according to the current settings and current status.
        /// This method is called when the switch settings or settings are updated.
        /// </summary>
        /// <param name="associationAppId">the association app id</param>
        public void CalculateAndUpdateFullBookedFlag(string associationAppId)
        {
            try
            {
                // Unlike SetOobeQuietPeriodToastLimitState, a null settings object leaves the
                // existing flag untouched.
                if (_oobeQuietPeriodMessageSettings == null)
                {
                    LogUtil.Logger.Info($"CalculateAndUpdateFullBookedFlag skipped because settings are null.");
                    return;
                }
                var OOBEDays = DateTimeOffset.Now - _oobeDateTime;
                // After the quiet period nothing is written, so whatever flag value exists is left
                // as it was.
                if (OOBEDays.TotalDays > _oobeQuietPeriodMessageSettings.MaxOOBEQuietPeriodDays)
                {
                    LogUtil.Logger.Info($"CalculateAndUpdateFullBookedFlag skipped because OOBE days are {OOBEDays.TotalDays}.");
                    return;
                }

                // Either condition clears the flag, so a disabled or unsupported association never
                // stays marked as fully booked.
                if (!IsSupported(associationAppId) || !IsOobeQuietPeriodToastLimitStateEnabled(associationAppId))
                {
                    LogUtil.Logger.Info($"OOBE Quiet Period Toast Limit function is not supported or not enabled for associationAppId: {associationAppId}");
                    RecordFullBookedFlag(associationAppId, 0);
                    return;
                }
                // The count is recomputed from scratch, so the flag can move from 1 back to 0 when
                // counted inputs shrink, for example when the SmartShare value is no longer 1.
                int count = GetDisplayMessageCountExcludingWhitelist(associationAppId) + GetSmartShareMessageNumber();
                RecordFullBookedFlag(associationAppId, count >= _oobeQuietPeriodMessageSettings.MaxAllowedNumber ? 1 : 0);

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: CalculateAndUpdateFullBookedFlag failed for exception: {e.Message}");
            }
        }

        /// <summary>
        /// Update all full booked flags for all association apps.
        /// This method is called when the smart share settings are updated.
        /// </summary>
        public void CalculateAndUpdateAllFullBookedFlag()
        {
            try
            {
                // Only associations listed as keys of MessageIdsAllowed are refreshed;
                // associations configured elsewhere are not visited.
                var associations = _oobeQuietPeriodMessageSettings?.MessageIdsAllowed?.Keys;
                foreach (var association in associations)
                {
                    CalculateAndUpdateFullBookedFlag(association);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: CalculateAndUpdateAllBookedFlag failed for exception: {e.Message}");
            }
        }

        /// <summary>
        /// Reads the first run date from machine information; on any exception it logs and falls
        /// through to the current time.
        /// </summary>
        private DateTimeOffset GetOOBETime()
        {
            try
            {
                return _machineInformationAgent.GetSystemInformation().FirstRunDate;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: GetOOBETime failed for exception: {ex.Message}");
            }
            // DateTime.Now converts implicitly to a local DateTimeOffset; with this fallback the
            // quiet period starts at construction.
            return DateTime.Now; // return current time if failed to get OOBE time
        }

        /// <summary>
        /// Count displayed messages of the association app, excluding whitelist messages and excluded categories
        /// </summary>
        /// <param name="associationAppId">the association app id</param>
        /// <returns>the count</returns>        
        private int GetDisplayMessageCountExcludingWhitelist(string associationAppId)
        {
            // Every Displayed history entry counts separately, so a message displayed twice adds
            // two.
            var allHistories = _transactionAgent.GetAllHistory().Where(msg => msg.Type == TransactionType.Displayed);
            MessageInformationRepository messageInformation = new MessageInformationRepository();
            var allMessagesInfo = messageInformation.GetAllMessageInformation();
            var displayedMessages = allHistories.Where(msg =>
            {
                // Each history entry is matched to message information by id with a linear search,
                // so cost grows with history size times message count.
                var messageInformationItem = allMessagesInfo.FirstOrDefault(x => x.MessageId == msg.MessageId);
                // Entries with no matching message information, another association or an excluded
                // PreferenceType are dropped; the query is deferred until Count runs below.
                if (messageInformationItem.MessageId != Guid.Empty &&
                    associationAppId.Equals(messageInformationItem.Association) &&
                    !IsExcludedCategory(messageInformationItem.PreferenceType))
                {
                    return true;
                }
                return false;
            });
            // remove whitelist messages
            if (_oobeQuietPeriodMessageSettings != null)
            {
                // Whitelisted ids for this association are removed from the count; without a
                // whitelist entry the plain count is returned.
                if (_oobeQuietPeriodMessageSettings.MessageIdsAllowed.ContainsKey(associationAppId))
                {
                    // Same Guid.Empty test as in Evaluate: an entry is counted only when its id is
                    // not found in the allowed array.
                    return displayedMessages.Count(msg =>
                     _oobeQuietPeriodMessageSettings.MessageIdsAllowed[associationAppId].FirstOrDefault(x => x == msg.MessageId) == Guid.Empty);
                }
                return displayedMessages.Count();
            }
            return displayedMessages.Count();
        }

        /// <summary>
        /// Returns false when settings or the excluded list are missing.
        /// </summary>
        private bool IsExcludedCategory(string category)
        {
            if (_oobeQuietPeriodMessageSettings == null || _oobeQuietPeriodMessageSettings.ExcludedCategory == null)
            {
                return false;
            }
            // Comparison ignores case, so "Promo" matches "promo"; a null category never equals a
            // list entry, so it is never excluded.
            return _oobeQuietPeriodMessageSettings.ExcludedCategory.FirstOrDefault(x => x.Equals(category, StringComparison.OrdinalIgnoreCase)) != null;
        }

        /// <summary>
        /// internal
        /// </summary>
        /// <returns></returns>
        private bool IsAlreadyFullyBooked(string associationAppId)
        {
            try
            {
                IContainer gmaContainer = new RegistrySystem().LoadContainer(GMARegistryKeyPath);
                string keyName = FullBookedKeyName;
                // Key naming must match RecordFullBookedFlag exactly, or the stored flag would
                // never be found.
                if (!ConsumerAssociatedAppId.Equals(associationAppId))
                {
                    keyName = $"{FullBookedKeyName}_{associationAppId}";
                }
                // Only an integer value of exactly 1 means fully booked; a missing container,
                // missing value or any other number reads as false.
                if (gmaContainer?.GetValue(keyName)?.GetValueAsInt() == 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: IsAlreadyFullBooked failed for exception: {ex.Message}");
            }
            return false;
        }
        /// <summary>
        /// Writes 1 or 0 under the same per-association value name used by IsAlreadyFullyBooked;
        /// failures are logged and swallowed, so callers continue either way.
        /// </summary>
        private void RecordFullBookedFlag(string associationAppId, int value)
        {
            try
            {
                IContainer gmaContainer = new RegistrySystem().LoadContainer(GMARegistryKeyPath);
                string keyName = FullBookedKeyName;
                if (!ConsumerAssociatedAppId.Equals(associationAppId))
                {
                    keyName = $"{FullBookedKeyName}_{associationAppId}";
                }
                // record to registry only for UI no ICC control. Service won't check.
                gmaContainer.SetValue(keyName, value, RegistryKind.UI_Only);
                LogUtil.Logger.Info($"RecordFullBookedFlag set value to {value}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: RecordFullBookedFlag failed for exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Get the external message number from SmartShare settings, currently SmartShare only have one external message.
        /// </summary>
        /// <returns></returns>
        private int GetSmartShareMessageNumber()
        {
            try
            {
                // The SmartShare capability key is read fresh on each call, so changes there take
                // effect on the next evaluation or recalculation.
                IContainer externalContainer = new RegistrySystem().LoadContainer(SmartShareRegistryKeyPath);
                // Contributes at most 1 to any count; any value other than 1, or a missing key,
                // contributes 0.
                if (externalContainer?.GetValue(SmartShareToastKeyName)?.GetValueAsInt() == 1)
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: GetExternalMessageNumber failed for exception: {ex.Message}");
            }
            return 0;
        }
        /// <summary>
        /// Get the default enabled settings for the association app id, if not found, return true
        /// </summary>
        /// <param name="associationAppId"></param>
        /// <returns>the default value of the limit control settings</returns>
        private bool GetDefaultEnabledSetting(string associationAppId)
        {
            // Returns the configured default for the association, falling back to true when it is
            // absent or reading throws.
            try
            {
                if (_oobeQuietPeriodMessageSettings != null &&
                                _oobeQuietPeriodMessageSettings.DefaultEnabled != null &&
                                _oobeQuietPeriodMessageSettings.DefaultEnabled.ContainsKey(associationAppId))
                {
                    return _oobeQuietPeriodMessageSettings.DefaultEnabled[associationAppId];
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: GetDefaultEnabledSetting failed for exception: {ex.Message}");
            }
            return true; // enabled by default
        }

        /// <summary>
        /// Loads the OOBE quiet period message settings from the cloud settings
        /// </summary>
        private void InitializeSettings()
        {
            try
            {
                // Runs the add-in environment setup only when cloud settings are not yet
                // available, then checks again because setup may still leave them null.
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("GenericMessagingAddin");//setup sdk environment for GMA
                }
                if (AddinEnvironment.CloudSettings != null)
                {
                    var value = AddinEnvironment.CloudSettings["OOBEQuietPeriodMessageSettings"];
                    // A blank value leaves the settings null instead of deserializing.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // On a parse exception the catch logs it and the field keeps its previous
                        // value, which is null on first construction.
                        _oobeQuietPeriodMessageSettings = SerializeUtil.Serialization<OOBEQuietPeriodMessageSettings>.FromJson(value);
                        LogUtil.Logger.Info($"Settings created: {_oobeQuietPeriodMessageSettings.ToIntentedJson()}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"OOBEQuietPeriodAgent: Get Setting In AddinManifest for key OOBEQuietPeriodMessageFilter failed for exception: {ex.Message}");
            }
        }
        #endregion
    }
}
