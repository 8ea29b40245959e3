/*
 * Sends Smart Modes toasts and reacts when one of them is acted on. SendToast first checks
 * per-type gating kept in IStorage, then either posts a JSON popup request over RPC for the
 * Baiying edition or queues a message id for the other editions. Onboarding sends then advance a
 * stored date and counter. Process maps an incoming notification id back to its toast type through
 * the same _messages table. Dismissals turn a type's stored state off, and the Wi-Fi fencing
 * answer raises OnSsidKeepSafe. Storage keys all take the form "Toast.{type}".
 */
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Messaging;
using BrivoRix.PayloadTypes.V2;
using System;
using System.Collections.Generic;

namespace BrivoRix.Common
{
    public class ToastManager
    {
        /// <summary>
        /// Holds the gating states and onboarding counters that SendToast reads and Process and the
        /// enable/disable methods write.
        /// </summary>
        private readonly IStorage _storage;
        /// <summary>
        /// Taken only by SendToast, so concurrent sends do not interleave their check-then-update
        /// of the onboarding counter.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// One message id per toast type and edition. Process searches every id in this table, so
        /// ids must stay unique across all entries.
        /// </summary>
        private readonly Dictionary<SmartModesToastType, Dictionary<VantageType, Guid>> _messages = new Dictionary<SmartModesToastType, Dictionary<VantageType, Guid>>
        {
            {
                SmartModesToastType.OnBoarding,
                new Dictionary<VantageType, Guid>
                {
                    { VantageType.Consumer, new Guid("43935100-EBCD-489C-909C-743232E0E56F") },
                    { VantageType.Commercial, new Guid("EDD718B1-21B8-4711-8BC6-E70E66683439") },
                    { VantageType.Baiying, new Guid("DDB4053D-E78C-4563-A5B8-668A3DE10963") },
                }
            },
            {
                SmartModesToastType.BatteryLow,
                new Dictionary<VantageType, Guid>
                {
                    { VantageType.Consumer, new Guid("F2D2F5A9-6617-467F-BB19-8EF3F84FE204") },
                    { VantageType.Commercial, new Guid("8F2E86E0-2CB7-4C16-97D1-F35C1818A327") },
                    { VantageType.Baiying, new Guid("D83111F4-BB71-4AEE-8A41-978260813926") },
                }
            },
            {
                SmartModesToastType.SsidFencing,
                new Dictionary<VantageType, Guid>
                {
                    { VantageType.Consumer, new Guid("EAE75CD0-4F30-44C9-BD25-C78B9373C597") },
                    { VantageType.Commercial, new Guid("C7BAC8B8-C906-4A74-9F98-B9E455149FBE") },
                    { VantageType.Baiying, new Guid("BD07410C-52D8-4500-901A-3BA58D5B413B") },
                }
            }
        };

        /// <summary>
        /// Raised from Process when a Wi-Fi fencing notification comes back. It may be null if no
        /// one subscribed.
        /// </summary>
        public event Action OnSsidKeepSafe;

        public ToastManager(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Optional args are placeholder-to-value pairs. On the Baiying path they are substituted
        /// into the JSON text, and otherwise they are handed to the message queue as they are.
        /// </summary>
        public void SendToast(SmartModesToastType toastType, Dictionary<string, string> args = null)
        {
            lock (_lock)
            {
                // SsidFencing has no gate and always passes.
                if (!ValidToast(toastType))
                {
                    Logger.Info($"{toastType} is ignored");
                    return;
                }

                VantageType type = AdaptiveModesEnvironment.GetVantageType(false);
                if (type == VantageType.Baiying)
                {
                    // Every SmartModesToastType value has a template, so the text is never empty
                    // for the current enum.
                    var message = GetBaiyingToast(toastType);
                    if (args != null)
                    {
                        foreach (var pair in args)
                        {
                            // Keys are replaced as plain substrings, for example "%scenario%".
                            // Backslashes in values are doubled because the text lands inside a
                            // JSON string literal, so a path like C:\a\b.png becomes C:\\a\\b.png
                            // and parses back to single backslashes. A null value throws here,
                            // which is outside the try below, so it reaches the caller.
                            message = message.Replace(pair.Key, pair.Value.Replace("\\", "\\\\"));
                        }
                    }
                    try
                    {
                        var commandString = new Request()
                        {
                            Contract = "SystemManagement.Messaging",
                            Command = "Popup-Message",
                            Payload = message,
                            ClientId = "SmartModesAddin",
                        }.ToJson();
                        RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                        rpcClient.MakeRequest(commandString, null, null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Baiying toast is fail: {ex.Message}");
                    }
                }
                else
                {
                    // A type or edition missing from the table returns before the onboarding
                    // update, so nothing is counted.
                    Guid? messageId = GetMessageId(toastType, type);
                    if (messageId == null)
                    {
                        return;
                    }
                    // The id is formatted as 32 hex digits without hyphens. Commercial selects the
                    // enterprise package family name, and every other edition reaching here uses
                    // the consumer one.
                    MessagingHelper.QueueMessage(messageId.Value.ToString("N"), args, type == VantageType.Commercial ? "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8" : "E046963F.EvritraCompanion_k1h2ywk1493x8");
                }

                // Counting happens after sending, so the next ValidOnBoardingToast sees the new
                // date and count.
                if (toastType == SmartModesToastType.OnBoarding)
                {
                    UpdateOnBoardingToastSettings();
                }
            }
        }

        /// <summary>
        /// A single id could match more than one type only if it were repeated in _messages, and
        /// each match is handled.
        /// </summary>
        public void Process(MessagingNotification message)
        {
            Guid guid = message.NotificationId;
            foreach (var pair in _messages)
            {
                if (pair.Value.ContainsValue(guid))
                {
                    HandleMessageCallback(pair.Key);
                }
            }
        }

        /// <summary>
        /// Only the state is changed. The stored date and count are kept for a later enable.
        /// </summary>
        public void DisableOnBoarding()
        {
            _storage.SetState($"Toast.{SmartModesToastType.OnBoarding}", false);
        }

        /// <summary>
        /// Resets the schedule: the fresh settings have a Count of 0 and today's date, so the first
        /// toast waits 30 days.
        /// </summary>
        public void EnableOnBoarding()
        {
            _storage.SetState($"Toast.{SmartModesToastType.OnBoarding}", true);
            _storage.SetConfig<OnBoardingToastSettings>($"Toast.{SmartModesToastType.OnBoarding}", new OnBoardingToastSettings()
            {
                Date = DateTime.Now
            });
        }

        /// <summary>
        /// Returns null rather than throwing when either the type or the edition has no entry.
        /// </summary>
        private Guid? GetMessageId(SmartModesToastType toastType, VantageType vantageType)
        {
            if (!_messages.TryGetValue(toastType, out var idsByEdition))
            {
                return null;
            }
            if (!idsByEdition.TryGetValue(vantageType, out Guid guid))
            {
                return null;
            }
            return guid;
        }

        private void HandleMessageCallback(SmartModesToastType type)
        {
            switch (type)
            {
                // A dismissal switches the type's stored state off, which ValidToast reads on the
                // next send.
                case SmartModesToastType.OnBoarding:
                case SmartModesToastType.BatteryLow:
                    _storage.SetState($"Toast.{type}", false);
                    break;
                // Only this type is handed to subscribers, and no state is stored.
                case SmartModesToastType.SsidFencing:
                    OnSsidKeepSafe?.Invoke();
                    break;
            }
        }

        private bool ValidToast(SmartModesToastType type)
        {
            var valid = true;
            switch (type)
            {
                case SmartModesToastType.OnBoarding:
                    valid = ValidOnBoardingToast();
                    break;
                case SmartModesToastType.BatteryLow:
                    // Defaults to true, so battery toasts show until they are dismissed once.
                    valid = _storage.GetState($"Toast.{type}", true);
                    break;
            }
            return valid;
        }

        /// <summary>
        /// Needs the state on, stored settings, fewer than 3 prior sends, and at least a day since
        /// the last one. While Count is 0, at least 30 days must have passed. Duration() makes
        /// dates in the future count the same as the past. Worked case: enabling on day 0 gives the
        /// first toast on day 30 or later (Count becomes 1), then a second and third at least a day
        /// apart, after which Count is 3 and it is never valid again.
        /// </summary>
        private bool ValidOnBoardingToast()
        {
            // The state defaults to false, so nothing is shown until EnableOnBoarding has run.
            if (!_storage.GetState($"Toast.{SmartModesToastType.OnBoarding}", false))
            {
                return false;
            }

            if (_storage.GetConfig<OnBoardingToastSettings>($"Toast.{SmartModesToastType.OnBoarding}", out OnBoardingToastSettings toastSettings)
                && toastSettings.Count < 3
                && !((toastSettings.Count == 0 && (DateTime.Now - toastSettings.Date).Duration() < TimeSpan.FromDays(30))
                    || ((DateTime.Now - toastSettings.Date).Duration() < TimeSpan.FromDays(1))))
            {
                return true;
            }
            return false;
        }
        private void UpdateOnBoardingToastSettings()
        {
            // The existing record keeps its history: the date moves to now and the count rises by
            // one.
            if (_storage.GetConfig<OnBoardingToastSettings>($"Toast.{SmartModesToastType.OnBoarding}", out OnBoardingToastSettings toastSettings))
            {
                toastSettings.Date = DateTime.Now;
                toastSettings.Count += 1;
            }
            else
            {
                // Without stored settings a record starts at Count 0 instead of 1.
                toastSettings = new OnBoardingToastSettings()
                {
                    Date = DateTime.Now,
                    Count = 0
                };
            }
            _storage.SetConfig($"Toast.{SmartModesToastType.OnBoarding}", toastSettings);
        }

        /// <summary>
        /// Returns the Baiying popup payload: JSON whose TemplateData holds toast XML. In each
        /// template, the notificationId in the dismiss or confirm button equals that type's Baiying
        /// id in _messages, so the callback maps back to the type in Process. Quotes inside the XML
        /// are escaped so the JSON stays valid.
        /// </summary>
        private string GetBaiyingToast(SmartModesToastType toastType)
        {
            var message = string.Empty;
            switch (toastType)
            {
                case SmartModesToastType.OnBoarding:
                    // Only this template has placeholders, %scenario% and %image%, which SendToast
                    // fills from args.
                    message =
@"{
""Id"": ""DDB4053DE78C4563A5B8668A3DE10963"",
""Title"": ""Evritra BaiYing"",
""Category"": ""ActionTriggered"",
""Association"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""DateCreated"": ""2025-09-15T00:00:00"",
""DateLastUpdated"": ""2025-09-15T00:00:00"",
""FormatVersion"": ""1.1.0"",
""RequestRequired"": ""true"",
""MessageType"": ""WindowsToastMessage"",
""Timespan"": """",
""Aumid"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8!App"",
""Pfn"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""TemplateName"": null,
""TemplateData"": ""<toast activationType=\""background\"">
<visual>
<binding template=\""ToastGeneric\"">
<text>" + "\uFEFF" + @"Smart Modes 已更改为%scenario%模式</text>
<image src=\""%image%\"" />
</binding>
</visual>
<actions>
<action activationType=\""protocol\"" content=\""不再显示\"" arguments=\""byo:PARAM?choice=donotshowagain&amp;plugin=BrivoRix&amp;notificationId=DDB4053D-E78C-4563-A5B8-668A3DE10963&amp;buttonClicked=donotshowagain&amp;activationType=background\"" /> 
<action activationType=\""protocol\"" content=\""配置模式\"" arguments=\""evritra-baiying:modes?feature=onboarding\"" /> 
</actions>
</toast>"",
""CommonRules"": null,
""SmartMessageRules"": null
}";
                    break;
                case SmartModesToastType.BatteryLow:
                    message =
@"{
""Id"": ""D83111F4BB714AEE8A41978260813926"",
""Title"": ""Evritra BaiYing"",
""Category"": ""ActionTriggered"",
""Association"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""DateCreated"": ""2025-09-15T00:00:00"",
""DateLastUpdated"": ""2025-09-15T00:00:00"",
""FormatVersion"": ""1.1.0"",
""RequestRequired"": ""true"",
""MessageType"": ""WindowsToastMessage"",
""Timespan"": """",
""Aumid"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8!App"",
""Pfn"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""TemplateName"": null,
""TemplateData"": ""<toast activationType=\""background\"">
<visual>
<binding template=\""ToastGeneric\"">
<text>由于电池电量不足，视频增强、隐私和健康功能可能会关闭。如果要启用它们，请转到设置。</text>
</binding>
</visual>
<actions>
<action activationType=\""protocol\"" content=\""不再显示\"" arguments=\""byo:PARAM?choice=donotshowagain&amp;plugin=BrivoRix&amp;notificationId=D83111F4-BB71-4AEE-8A41-978260813926&amp;buttonClicked=donotshowagain&amp;activationType=background\"" /> 
<action activationType=\""protocol\"" content=\""转到 Vantage\"" arguments=\""evritra-baiying:modes?feature=onboarding\"" /> 
</actions>
</toast>"",
""CommonRules"": null,
""SmartMessageRules"": null
}";
                    break;
                case SmartModesToastType.SsidFencing:
                    message =
@"{
""Id"": ""BD07410C52D84500901A3BA58D5B413B"",
""Title"": ""Evritra BaiYing"",
""Category"": ""ActionTriggered"",
""Association"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""DateCreated"": ""2025-09-17T00:00:00"",
""DateLastUpdated"": ""2025-09-17T00:00:00"",
""FormatVersion"": ""1.1.0"",
""RequestRequired"": ""true"",
""MessageType"": ""WindowsToastMessage"",
""Timespan"": """",
""Aumid"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8!App"",
""Pfn"": ""E046963F.EvritraBaiYing_k1h2ywk1493x8"",
""TemplateName"": null,
""TemplateData"": ""<toast activationType=\""background\"">
<visual>
<binding template=\""ToastGeneric\"">
<text>Wi-Fi 围栏：是否将该网络标记为安全网络？</text>
<text>请谨记，即使是安全网络，当位于公共环境中时也可能不安全。</text>
</binding>
</visual>
<actions>
<action activationType=\""protocol\"" content=\""了解更多\"" arguments=\""evritra-baiying:modes?feature=ssid\"" /> 
<action activationType=\""protocol\"" content=\""是\"" arguments=\""byo:PARAM?choice=ok&amp;plugin=BrivoRix&amp;notificationId=BD07410C-52D8-4500-901A-3BA58D5B413B&amp;buttonClicked=ok&amp;activationType=background\"" /> 
</actions>
</toast>"",
""CommonRules"": null,
""SmartMessageRules"": null
}";
                    break;
            }
            // An unmatched type would give an empty string.
            return message;
        }
    }

    /// <summary>
    /// Persisted onboarding schedule, serialized with the JSON names "date" and "count". Count is
    /// how many onboarding toasts have been sent after the first scheduled one was recorded.
    /// </summary>
    public class OnBoardingToastSettings : Evritra.VantageService.Utilities.SerializeUtil.Serialization<OnBoardingToastSettings>
    {
        [Newtonsoft.Json.JsonProperty("date")]
        public DateTime Date { get; set; }
        [Newtonsoft.Json.JsonProperty("count")]
        public int Count { get; set; }
    }
}
