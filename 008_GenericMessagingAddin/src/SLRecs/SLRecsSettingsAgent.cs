using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using GenericMessagingAddin;
using GenericMessagingAddin.Model;

namespace SLRecs
{
    /// <summary>
    /// Knows the SLRecs messages: the three kinds held in the add-in's resources (one page, two pages,
    /// one page without Vantage). A message id is an SLRecs one when it is the id of one of them.
    /// </summary>
    public class SLRecsSettingsAgent
    {
        public const string OnePageKey = "VantageSLRecsOnePage";
        public const string TwoPageKey = "VantageSLRecs";
        public const string OnePageWithoutVantageKey = "VantageSLRecsOnePageNoVantage";

        private static readonly Lazy<SLRecsSettingsAgent> Instance = new Lazy<SLRecsSettingsAgent>(() => new SLRecsSettingsAgent());

        private readonly Dictionary<string, Guid> _messageIds = new Dictionary<string, Guid>();

        private SLRecsSettingsAgent()
        {
        }

        public static SLRecsSettingsAgent GetInstance()
        {
            return Instance.Value;
        }

        public bool IsSLRecsMessage(Guid msgId)
        {
            return IsSLRecsOnePageMessage(msgId) || IsSLRecsTwoPageMessage(msgId) || IsSLRecsOnePageWithoutVantageMessage(msgId);
        }

        public bool IsSLRecsOnePageMessage(Guid msgId)
        {
            return IsMessageOf(OnePageKey, msgId);
        }

        public bool IsSLRecsTwoPageMessage(Guid msgId)
        {
            return IsMessageOf(TwoPageKey, msgId);
        }

        public bool IsSLRecsOnePageWithoutVantageMessage(Guid msgId)
        {
            return IsMessageOf(OnePageWithoutVantageKey, msgId);
        }

        private bool IsMessageOf(string key, Guid msgId)
        {
            if (msgId == Guid.Empty)
            {
                return false;
            }
            return GetMessageId(key) == msgId;
        }

        private Guid GetMessageId(string key)
        {
            lock (_messageIds)
            {
                if (!_messageIds.TryGetValue(key, out Guid id))
                {
                    try
                    {
                        id = Serialization<Message>.FromJson(ResourceLoader.GetInstance().GetSLRecsMessage(key))?.Id ?? Guid.Empty;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Warn($"SLRecsSettingsAgent: no SLRecs message {key} in resources. {ex.Message}");
                        id = Guid.Empty;
                    }
                    _messageIds[key] = id;
                }
                return id;
            }
        }
    

        /// <summary>
        /// The protocol prefixes an SLRecs pop-up button may launch: the multi-string value
        /// ProtocolWhiteList under the add-in's SLRecs key, else web addresses only.
        /// </summary>
        public List<string> GetProtocolWhiteList()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Evritra\VantageService\AddinData\GenericMessagingAddin\SLRecs"))
                {
                    if (key?.GetValue("ProtocolWhiteList") is string[] list)
                    {
                        return new List<string>(list);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"SLRecsSettingsAgent: cannot read the protocol white list. {ex.Message}");
            }
            return new List<string> { "http://", "https://" };
        }
    }
}
