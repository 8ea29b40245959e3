using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.IOWrappers;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Messaging;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Nls;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Engine
{
    /// <summary>
    /// Toasts of the update engine, queued through the messaging add-in.
    /// </summary>
    public static class NotificationManager
    {
        public const string InstallCompleteMessageId = "SystemUpdate.UpdatesInstalled";

        public const string AssociatedApp = "Evritra Vantage";

        public static bool PopupToastMessageAfterInstall()
        {
            bool queued = MessagingHelper.QueueMessage(InstallCompleteMessageId, new Dictionary<string, string>(), AssociatedApp);
            LogUtil.Logger.Info("toast after install queued: " + queued);
            return queued;
        }

        /// <summary>
        /// A user interface string in the active language; the key itself when it is not translated.
        /// </summary>
        public static string GetStringFromNLSRepository(string key)
        {
            try
            {
                string value = NlsResources.Instance.TranslatedStrings?[key] ?? NlsResources.Instance.NoTranslatedStrings?[key];
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("NLS string " + key + " not read: " + ex.Message);
            }
            return key;
        }

        /// <summary>
        /// The two-letter language of the user interface, e.g. "en", "ar".
        /// </summary>
        public static string GetCurrentLocale()
        {
            try
            {
                string language = NlsResources.Instance.ActiveLanguage;
                return string.IsNullOrEmpty(language) ? string.Empty : language.Substring(0, Math.Min(2, language.Length)).ToLowerInvariant();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The file name of a company logo put in resources\logo beside the engine, or "" for the default logo.
        /// </summary>
        public static string GetCustomizedLogoName(IDirectoryWrapper directory)
        {
            try
            {
                string folder = Path.Combine(EnvironmentManager.InstallDirectory, "resources", "logo");
                string file = directory.GetFiles(folder, "*.png").FirstOrDefault();
                return file == null ? string.Empty : Path.GetFileName(file);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The restart warning: the computer restarts in timeOut seconds.
        /// </summary>
        public static string GetForceRebootMessage(int timeOut)
        {
            return string.Format(GetStringFromNLSRepository("FORCE_REBOOT_MESSAGE"), Math.Max(1, timeOut / 60));
        }

        public static string GetForceRebootCountingMessage()
        {
            return GetStringFromNLSRepository("FORCE_REBOOT_COUNTING_TEXT");
        }

        /// <summary>
        /// The texts of the install prompt: the updates to install (only those needing a restart
        /// when onlyShowRebootPackage), a warning with the restart and the deferrals left, and
        /// whether one of them needs a restart.
        /// </summary>
        public static (string msg, string title, bool isForceReboot) GetUpdateMessage(string[] updatelist, Dictionary<string, Update> availableUpdates,
            bool supportDefer, bool supportLater, uint? deferTime, uint? deferLimit, uint? deferCounter, bool onlyShowRebootPackage)
        {
            List<Update> updates = (updatelist ?? new string[0]).Where(id => availableUpdates != null && availableUpdates.ContainsKey(id))
                .Select(id => availableUpdates[id]).ToList();
            List<Update> rebootUpdates = updates.Where(NeedsRestart).ToList();
            bool isForceReboot = rebootUpdates.Count > 0;
            IEnumerable<Update> shown = onlyShowRebootPackage && isForceReboot ? rebootUpdates : updates;

            string msg = GetStringFromNLSRepository("AU_UPDATES_READY_TEXT") + System.Environment.NewLine
                + string.Join(System.Environment.NewLine, shown.Select(u => u.Title));
            List<string> warnings = new List<string>();
            if (isForceReboot)
            {
                warnings.Add(GetStringFromNLSRepository("AU_RESTART_WARNING_TEXT"));
            }
            if (supportDefer && deferCounter.HasValue)
            {
                warnings.Add(string.Format(GetStringFromNLSRepository("AU_DEFER_TEXT"), deferCounter, deferLimit, deferTime));
            }
            else if (supportLater)
            {
                warnings.Add(GetStringFromNLSRepository("AU_LATER_TEXT"));
            }
            return (msg, string.Join(" ", warnings), isForceReboot);
        }

        private static bool NeedsRestart(Update update)
        {
            RebootType? type = update?.Package?.Reboot?.Type;
            return type == RebootType.RebootForced || type == RebootType.RebootRequested || type == RebootType.PowerOffForced || type == RebootType.RebootDelayed;
        }
    }
}
