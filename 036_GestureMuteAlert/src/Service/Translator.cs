/*
 * Singleton that looks up resource strings in a culture derived from the current UI culture. It
 * recomputes that culture when Windows reports a locale preference change or when the User Profile
 * registry key changes. Init sets the culture once and then subscribes to both sources; GetValue
 * reads StringResources with whichever culture was set last.
 */
using System;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;
using GestureMuteAlert.Utils;
using GestureMuteAlert.Properties;

namespace GestureMuteAlert.Service
{
    public class Translator
    {
        private static readonly Lazy<Translator> _instance = new Lazy<Translator>(() => new Translator());

        private Evritra.VantageService.Utilities.RegistryUtil.RegistryMonitor _monitor;
        private CultureInfo _cultureInfo;

        private Translator()
        {
            Init();
        }

        /// <summary>
        /// The finalizer stops the registry monitor and unhooks its handler only while monitoring
        /// is still running.
        /// </summary>
        ~Translator()
        {
            if (_monitor?.IsMonitoring == true)
            {
                _monitor.Stop();
                _monitor.RegChanged -= Monitor_RegChanged;
            }
        }

        public static Translator GetInstance()
        {
            return _instance.Value;
        }

        public string GetValue(string key)
        {
            try
            {
                // ResourceManager returns null for an unknown key; only a thrown exception is
                // turned into an empty string.
                return StringResources.ResourceManager.GetString(key, _cultureInfo);
            }
            catch (Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Error($"{key}: {ex.Message}");
                return string.Empty;
            }
        }

        private void Init()
        {
            Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Info("Translator init");
            InitLanguageMapping();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // Setting WatchSubTree to false limits notifications to changes on this key itself.
            _monitor = new Evritra.VantageService.Utilities.RegistryUtil.RegistryMonitor("HKEY_CURRENT_USER\\Control Panel\\International\\User Profile", true)
            {
                WatchSubTree = false
            };
            _monitor.RegChanged += Monitor_RegChanged;
            _monitor.Start();
        }

        private void Monitor_RegChanged(object sender, string e)
        {
            Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Info("Translator: language changed from registry");
            InitLanguageMapping();
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.Locale)
            {
                Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Info("change language");
                InitLanguageMapping();
            }
        }

        private void InitLanguageMapping()
        {
            var language = CultureInfo.CurrentUICulture.Name;

            //有可能从注册表里读到下面三种之外的语言，不知道是微软的预埋的，还是特定地区出货机器定制， 遇到不识别的语言，我们统一改到zh-CN
            var languageCheck = language.ToLower();
            // Chinese tags are folded into two cultures: "zh-HK" lowers to "zh-hk", which is in
            // the list, giving "zh-TW"; "zh-SG" is not in the list and gives "zh-CN". Other
            // languages pass through unchanged.
            if (languageCheck.StartsWith("zh-"))
            {
                language = (new string[] { "zh-hant-tw", "zh-hant", "zh-hk", "zh-mo", "zh-tw" }).Contains(languageCheck) ? "zh-TW" : "zh-CN";
                Evritra.VantageService.Utilities.LogUtil.LogUtil.Logger.Info("assign language to " + language);
            }

            // Releasing the cached resource sets makes later lookups load them again for the new
            // culture.
            StringResources.ResourceManager.ReleaseAllResources();
            _cultureInfo = new CultureInfo(language);
        }
    }
}
