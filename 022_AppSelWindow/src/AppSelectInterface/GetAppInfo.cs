/*
 * Carries the details of one chosen application as plain get/set pairs over private fields.
 * Nothing is checked and no field depends on another, so any mix of values can be set. Each
 * property returns exactly what was last stored, or null or the default enum value if nothing was
 * set.
 */
namespace AppSelWindow.AppSelectInterface
{
    /// <summary>
    /// This is the Common Application Information Class
    /// </summary>
    public class GetAppInfo
    {
        /// <summary>
        /// Backs ApplicationType. Which of the string fields below are filled depends on the
        /// caller; the summaries on the properties split them between desktop apps and store or
        /// system apps.
        /// </summary>
        private AppType _type;

        private string _displayName;
        private string _appUserModelId;
        private string _appPath;
        private string _fullName;
        private string _verificationType;
        private string _clientID;

        /// <summary>
        /// Backs the property of the same name; the setter stores the value exactly as given.
        /// </summary>
        private SelectApplicationMethod _selectApplicationMethod;

        /// <summary>
        /// Desktop Application
        /// </summary>
        public AppType ApplicationType
        {
            get { return _type; }
            set { _type = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }

            set { _displayName = value; }
        }
       
        /// <summary>
        /// Store Application and System App
        /// </summary>
        public string AppUserModelId
        {
            get { return _appUserModelId; }
            set { _appUserModelId = value; }
        }

        /// <summary>
        /// Desktop Application
        /// </summary>
        public string AppPath
        {
            get { return _appPath; }
            set { _appPath = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }
        public string VerificationType
        {
            get { return _verificationType; }
            set { _verificationType = value; }
        }
        public string ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }
        public SelectApplicationMethod SelectApplicationMethod
        {
            get { return _selectApplicationMethod; }
            set { _selectApplicationMethod = value; }
        }
    }    
}
