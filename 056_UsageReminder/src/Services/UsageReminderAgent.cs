using System.IO;
using Evritra.Modern.CoreTypes.Models.AppTagList;
using Evritra.Modern.Utilities.Services;
using Evritra.VantageService.Utilities.LogUtil;

namespace UsageReminder.Services
{
    /// <summary>
    /// What the inactive-user reminders rest on: whether the companion app is installed, and the
    /// machine's apps and tags.
    /// </summary>
    public class UsageReminderAgent
    {
        private readonly InformationStack _infoStack;

        public UsageReminderAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
        }

        /// <summary>
        /// True when the companion app's LocalState folder exists, i.e. the app is installed.
        /// </summary>
        public bool ShouldRun()
        {
            if (Directory.Exists(Constants.AppLocalState))
            {
                return true;
            }

            Logger.Log(Logger.Level.Info, "Recommended Notifications : LocalState folder is not found, i.e., Companion is not installed");
            _infoStack.Append("LocalState folder is not found, i.e., Companion is not installed");
            return false;
        }

        /// <summary>
        /// Null when AppsAndTags.xml is absent.
        /// </summary>
        public AppAndTagCollection GetAppTagCollection()
        {
            if (!File.Exists(Constants.AppsAndTags))
            {
                _infoStack.Append("AppsAndTags.xml file doesn't exist");
                return null;
            }

            return Serializer.Deserialize<AppAndTagCollection>(File.ReadAllText(Constants.AppsAndTags));
        }
    }
}
