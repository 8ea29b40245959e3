/*
 * Decides whether a message should be held back while the user is busy or away. The lazily built
 * singleton reads a feature flag, and only if it is on does it load a JSON config of message IDs
 * or categories from cloud settings. ShouldMessageBeSuppressed first checks the message against
 * that config with IsQuietModeAwareMessage, then checks do-not-disturb, focus mode and screen
 * lock. If the flag is off or the config is missing, blank or fails to load, the config stays null
 * and no message is suppressed.
 */
using System;
using System.Linq;
using GenericMessagingAddin;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Shared;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Utilities
{
    public class QuietModeAwareMessageManager
    {
        private static readonly Lazy<QuietModeAwareMessageManager> Instance =
            new Lazy<QuietModeAwareMessageManager>(() =>
            {
                return new QuietModeAwareMessageManager();
            });
        /// <summary>
        /// Null until the constructor loads a config; while it is null, IsQuietModeAwareMessage
        /// returns false for every message.
        /// </summary>
        private QuietModeAwareMessageConfig _dNDSensitiveToastConfig;

        // Private constructor to prevent instantiation
        private QuietModeAwareMessageManager()
        {
            // Runs once per process through Lazy, so config changes are not picked up later. Any
            // failure is logged and leaves the config null.
            try
            {
                if (!IsQuietModeAwareEnabled())
                    return;

                // Setup is called only when cloud settings are not yet loaded, and the result is
                // checked again because Setup may still leave them null.
                if(AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("GenericMessagingAddin");
                }

                if (AddinEnvironment.CloudSettings != null)
                {
                    var dNDConfigStr = AddinEnvironment.CloudSettings["QuietModeAwareMessageConfig"];
                    if (!string.IsNullOrWhiteSpace(dNDConfigStr))
                    {
                        _dNDSensitiveToastConfig = Serialization<QuietModeAwareMessageConfig>.FromJson(dNDConfigStr);
                        LogUtil.Logger.Info("decode QuietModeAwareMessageConfig");
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Get QuietModeAwareMessageConfig failed for exception: {ex.Message}");
            }
        }

        public static QuietModeAwareMessageManager GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// A non-empty Messages list takes precedence, and Categories is then ignored entirely. In
        /// either list a "*" entry matches every message. Example: with Messages empty and
        /// Categories ["Promo"], a message of category "promo" matches, because the comparison
        /// ignores case.
        /// </summary>
        public bool IsQuietModeAwareMessage(Message msg)
        {
            if(_dNDSensitiveToastConfig == null) 
                return false;

            if (_dNDSensitiveToastConfig.Messages != null && _dNDSensitiveToastConfig.Messages.Length > 0)
            {
                if(_dNDSensitiveToastConfig.Messages.Contains("*")) 
                {
                    LogUtil.Logger.Info($"QuietModeAwareMessageConfig Messages contains *, all messages are considered quiet mode aware.");
                    return true;
                }

                // Each entry is parsed with Guid.Parse, and Any stops at the first match. An entry
                // that is not a GUID and is reached before a match throws FormatException to the
                // caller.
                return _dNDSensitiveToastConfig.Messages.Any(id => Guid.Parse(id) == msg.Id);
            }
            else if (_dNDSensitiveToastConfig.Categories != null && _dNDSensitiveToastConfig.Categories.Length > 0)
            {
                if(_dNDSensitiveToastConfig.Categories.Contains("*")) 
                {
                    LogUtil.Logger.Info($"QuietModeAwareMessageConfig Categories contains *, all category messages are considered quiet mode aware.");
                    return true;
                }

                return _dNDSensitiveToastConfig.Categories.Any(category =>
                    category.Equals(msg.Category, StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }

        /// <summary>
        /// Returns true only for a matching message while DND, focus mode or screen lock is on,
        /// checked in that order with short-circuit. Exceptions, including a bad GUID in the
        /// config, are logged and yield false, so the message is shown.
        /// </summary>
        public bool ShouldMessageBeSuppressed(Message msg)
        {
            try
            {
                if (IsQuietModeAwareMessage(msg))
                {
                    if (FocusAndDNDStateHelper.IsDNDOn() 
                        || FocusAndDNDStateHelper.IsFocusModeOn() 
                        || FocusAndDNDStateHelper.IsScreenLocked())
                    {
                        LogUtil.Logger.Info($"Message {msg.Id.ToString()} is Quiet Mode Aware Message and DND,focus mode,or screen lock is on, aborting handler.");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"ShouldMessageBeSuppressed failed for exception: {ex.Message} - Message ID: {msg.Id.ToString()}");
            }

            return false;
        }

        /// <summary>
        /// A null group value becomes "false". bool.Parse accepts "true" or "false" in any case,
        /// and anything else throws FormatException, which is logged and gives false.
        /// </summary>
        private static bool IsQuietModeAwareEnabled()
        {
            try
            {
                return bool.Parse(DeviceFilterHelper.GetHypothesisGroup("QuietModeAwareMessageControl") ?? "false");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"NeedQuietModeAware failed, error: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Shape of the cloud JSON: the keys "Messages" (GUID strings or "*") and "Categories"
        /// (category names or "*").
        /// </summary>
        private class QuietModeAwareMessageConfig : Serialization<QuietModeAwareMessageConfig>
        {
            [JsonProperty("Messages")]
            public string[] Messages { get; private set; }
            [JsonProperty("Categories")]
            public string[] Categories { get; private set; }
        }
    }
}
