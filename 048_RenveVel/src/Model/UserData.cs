/*
 * Classes that make up the user record file. A UserData root holds the last session state, the
 * message history, the network scan history and the toast promotion state, plus its own version
 * and its creation and modification times. Each class keeps its values in nullable typed fields
 * marked XmlIgnore and exposes them to XmlSerializer as string attributes through paired
 * properties. Getters return null for absent values so the attribute is omitted. Setters treat
 * empty text as absent and ignore text that does not parse, keeping the earlier value.
 */
using System;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace RenveVel.Model
{
    /// <summary>
    /// Promotion toast state: a promote time and an integer interval, both stored as attributes of
    /// a PromoteToastState element.
    /// </summary>
    [XmlRoot(ElementName = "PromoteToastState")]
    public sealed class PromoteToastState
    {
        [XmlIgnore]
        public DateTime? PromoteTime;
        [XmlIgnore]
        public int? Interval;


        /// <summary>
        /// Default constructor
        /// </summary>
        public PromoteToastState()
        {
            PromoteTime = null;
            // Interval starts at 0, not null, so a new state writes interval="0". The attribute
            // disappears only when code sets Interval to null.
            Interval = 0;
        }

        [XmlAttribute(AttributeName = "promoteTime")]
        public string XmlDoNotUsePromoteTime
        {
            get
            {
                if (!PromoteTime.HasValue)
                {
                    return null;
                }

                return PromoteTime.Value.ToString("s");
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.PromoteTime = null;
                    return;
                }

                DateTime time;
                if (DateTime.TryParse(value, out time))
                {
                    this.PromoteTime = time;
                }
            }
        }

        [XmlAttribute(AttributeName = "interval")]
        public string XmlDoNotUseInteval
        {
            get
            {
                if (!Interval.HasValue)
                {
                    return null;
                }

                return Interval.Value.ToString();
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty attribute reads back as 0 rather than null, which matches the
                    // constructor default. Text such as "abc", or a number outside int's range,
                    // leaves Interval unchanged.
                    this.Interval = 0;
                    return;
                }

                int interval;
                if (int.TryParse(value, out interval))
                {
                    this.Interval = interval;
                }
            }
        }
    }

    /// <summary>
    /// Six flags from the last session, each true, false or unknown, saved as a LastSessionState
    /// element. Null means the flag was not recorded, and its attribute stays out of the file.
    /// </summary>
    [XmlRoot(ElementName = "LastSessionState")]
    public sealed class SessionState
    {
        [XmlIgnore]
        public bool? UserPreference;
        [XmlIgnore]
        public bool? SystemPolicy;
        [XmlIgnore]
        public bool? IsSupported;
        [XmlIgnore]
        public bool? IsEnabled;

        [XmlIgnore]
        public bool? RequireLocationPermission;
        [XmlIgnore]
        public bool? LocationPermission;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SessionState()
        {
            UserPreference = null;
            SystemPolicy = null;
            IsSupported = null;
            IsEnabled = null;
            RequireLocationPermission = null;
            LocationPermission = null;
        }

        /// <summary>
        /// Each flag below has the same getter and setter pair. They differ only in the field they
        /// read and write and in the attribute name.
        /// </summary>
        [XmlAttribute(AttributeName = "userPreference")]
        public string XmlDoNotUseUserPreference
        {
            get
            {
                if (!UserPreference.HasValue)
                {
                    return null;
                }

                // bool.ToString gives "True" or "False", and ToLower makes the file hold "true" or
                // "false".
                return UserPreference.Value.ToString().ToLower();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.UserPreference = null;
                    return;
                }

                bool isEnabled = false;
                // bool.TryParse accepts only true or false, in any letter case and with
                // surrounding whitespace. Values such as "1" or "yes" keep the earlier setting,
                // which is null after construction.
                if (bool.TryParse(value, out isEnabled))
                {
                    this.UserPreference = isEnabled;
                }
            }
        }

        [XmlAttribute(AttributeName = "systemPolicy")]
        public string XmlDoNotUseSystemPolicy
        {
            get
            {
                if (!SystemPolicy.HasValue)
                {
                    return null;
                }

                return SystemPolicy.Value.ToString().ToLower();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SystemPolicy = null;
                    return;
                }

                bool isEnabled = false;
                if (bool.TryParse(value, out isEnabled))
                {
                    this.SystemPolicy = isEnabled;
                }
            }
        }

        [XmlAttribute(AttributeName = "isSupported")]
        public string XmlDoNotUseIsSupported
        {
            get
            {
                if (!IsSupported.HasValue)
                {
                    return null;
                }

                return IsSupported.Value.ToString().ToLower();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.IsSupported = null;
                    return;
                }

                bool isSupported = false;
                if (bool.TryParse(value, out isSupported))
                {
                    this.IsSupported = isSupported;
                }
            }
        }

        [XmlAttribute(AttributeName = "isEnabled")]
        public string XmlDoNotUseXmlDoNotUseIsEnabled
        {
            get
            {
                if (!IsEnabled.HasValue)
                {
                    return null;
                }

                return IsEnabled.Value.ToString().ToLower();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.IsEnabled = null;
                    return;
                }

                bool isEnabled = false;
                if (bool.TryParse(value, out isEnabled))
                {
                    this.IsEnabled = isEnabled;
                }
            }
        }

        [XmlAttribute(AttributeName = "requireLocationPermission")]
        public string XmlDoNotUseRequireLocationPermission
        {
            get
            {
                if (!RequireLocationPermission.HasValue)
                {
                    return null;
                }

                return RequireLocationPermission.Value.ToString().ToLower();
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.RequireLocationPermission = null;
                    return;
                }

                bool param;
                if (bool.TryParse(value, out param))
                {
                    this.RequireLocationPermission = param;
                }
            }
        }

        [XmlAttribute(AttributeName = "locationPermission")]
        public string XmlDoNotUseLocationPermission
        {
            get
            {
                if (!LocationPermission.HasValue)
                {
                    return null;
                }

                return LocationPermission.Value.ToString().ToLower();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.LocationPermission = null;
                    return;
                }

                bool permissionValue = false;
                if (bool.TryParse(value, out permissionValue))
                {
                    this.LocationPermission = permissionValue;
                }
            }
        }
    }

    /// <summary>
    /// User record file object
    /// </summary>
    [XmlRoot(ElementName = "UserData")]
    public class UserData : Serialization<UserData>
    {
        /// <summary>
        /// Version is a free-form string attribute copied as it is, with no parsing, and null
        /// leaves it out.
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        public string Version;
        [XmlIgnore]
        public DateTime? DateCreated;
        [XmlIgnore]
        public DateTime? DateModified;
        /// <summary>
        /// These element names set the child tag names inside UserData. They match each child
        /// class's own XmlRoot name, which XmlSerializer uses only when that class is the document
        /// root.
        /// </summary>
        [XmlElement(ElementName = "LastSessionState")]
        public SessionState State;
        [XmlElement(ElementName = "MessageHistory")]
        public Model.MessageHistory.MessageHistory MessageHistory;
        [XmlElement(ElementName = "NetworkHistory")]
        public Model.NetworkHistory.NetworkHistory NetworkHistory;
        [XmlElement(ElementName = "PromoteToastState")]
        public PromoteToastState PromoteToast;

        /// <summary>
        /// Default construct
        /// </summary>
        public UserData()
        {
            // Every child object gets a fresh empty instance. XmlSerializer runs this constructor
            // before reading, so a file that lacks one of these elements still loads with a
            // non-null, empty child.
            Version = null;
            DateCreated = null;
            DateModified = null;
            State = new SessionState();
            this.MessageHistory = new Model.MessageHistory.MessageHistory();
            this.NetworkHistory = new Model.NetworkHistory.NetworkHistory();
            PromoteToast = new PromoteToastState();
        }

        [XmlAttribute(AttributeName = "dateCreated")]
        public string XmlDoNotUseDateCreated
        {
            get
            {
                if (!DateCreated.HasValue)
                {
                    return null;
                }

                // Dates are written with the "s" sortable pattern, which omits fractions of a
                // second and any time zone. Reading uses DateTime.TryParse with the current
                // culture, so the value comes back with an unspecified kind.
                return DateCreated.Value.ToString("s");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.DateCreated = null;
                    return;
                }

                // TryParse overwrites the MinValue start in every case. On failure, DateCreated is
                // not assigned and keeps its earlier value.
                DateTime dateCreated = DateTime.MinValue;
                if (DateTime.TryParse(value, out dateCreated))
                {
                    this.DateCreated = dateCreated;
                }
            }
        }

        [XmlAttribute(AttributeName = "dateModified")]
        public string XmlDoNotUseDateModified
        {
            get
            {
                if (!DateModified.HasValue)
                {
                    return null;
                }

                return DateModified.Value.ToString("s");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.DateModified = null;
                    return;
                }

                DateTime dateModified = DateTime.MinValue;
                if (DateTime.TryParse(value, out dateModified))
                {
                    this.DateModified = dateModified;
                }
            }
        }

    }
}
