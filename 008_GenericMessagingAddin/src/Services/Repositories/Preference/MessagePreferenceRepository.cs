/*
 * Stores message preferences per application and per type through the preference table. Every
 * public method passes straight to the table without exception handling, so failures reach the
 * caller. The constructor obtains the table from GetInstance and calls CreateTable first.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Preference
{
    /// <summary>
    /// Plain mutable record keyed by application ID and type; IsEnabled is stored as an int rather
    /// than a bool.
    /// </summary>
    public struct PreferenceItem
    {
        public string AppID;
        public string Type;
        public int IsEnabled;

        public PreferenceItem(string appID, string type, int isEnabled)
        {
            AppID = appID;
            Type = type;
            IsEnabled = isEnabled;
        }
    }
    public class MessagePreferenceRepository : IMessagePreferenceAgent
    {
        private MessagePreferenceTable _messagePreferenceTable;

        public MessagePreferenceRepository()
        {
            Initialize();
        }

        public bool AddToPreference(PreferenceItem item)
        {
            return _messagePreferenceTable.AddToPreference(item);
        }

        public IEnumerable<PreferenceItem> GetAllPreferences()
        {
            return _messagePreferenceTable.GetAllPreferences();
        }
        public IEnumerable<PreferenceItem> GetPreferencesByApp(string appID)
        {
            return _messagePreferenceTable.GetPreferencesByApp(appID);
        }

        public IEnumerable<PreferenceItem> GetPreferencesByType(string type)
        {
            return _messagePreferenceTable.GetPreferencesByType(type);
        }

        /// <summary>
        /// Removal can target all rows for one application, or, through the method below, all rows
        /// for one type.
        /// </summary>
        public bool RemoveFromPreferenceByApp(string appID)
        {
            return _messagePreferenceTable.RemoveFromPreferenceByApp(appID);
        }

        public bool RemoveFromPreferenceByType(string type)
        {
            return _messagePreferenceTable.RemoveFromPreferenceByType(type);
        }

        private void Initialize()
        {
            _messagePreferenceTable = MessagePreferenceTable.GetInstance();
            _messagePreferenceTable.CreateTable();
            LogUtil.Logger.Info($"{nameof(MessagePreferenceRepository)} : Message preference has sucessfully initialized.");
        }
    }

}
