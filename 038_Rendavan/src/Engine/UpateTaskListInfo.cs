/*
 * Describes an update task's saved state for XmlSerializer. UpateTaskListInfo carries task-level
 * attributes, an array of per-package UpdateStatusItem entries and a check result element. Many
 * flags and codes are kept as strings such as "false" and "0". Both constructors assign defaults,
 * and XmlSerializer calls the parameterless constructor before it applies attributes, so any
 * attribute missing from the XML keeps its default.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using System;
using System.Xml.Serialization;

namespace Rendavan.Engine
{
    /// <summary>
    /// 保存子升级的信息
    /// </summary>
    [XmlRootAttribute(ElementName="UpateTaskListInfo")]
    public sealed class UpateTaskListInfo
    {
        [XmlAttribute("Stage")]
        public string Stage
        {
            get;
            set;
        }

        [XmlAttribute("CreateTime")]
        public string CreateTime
        {
            get;
            set;
        }

        /// <summary>
        /// A string, not a bool, so the XML attribute holds exactly the text assigned; Init starts
        /// it as "false".
        /// </summary>
        [XmlAttribute("IsFirstTimeScheduler")]
        public string IsFirstTimeScheduler
        {
            get;
            set;
        }

        [XmlAttribute("CheckNotifyFlag")]
        public string CheckNotifyFlag
        {
            get;
            set;
        }

        [XmlAttribute("SessionId")]
        public string SessionId
        {
            get;
            set;
        }

        [XmlAttribute("HistoryUpdated")]
        public bool HistoryUpdated
        {
            get;
            set;
        }

        [XmlAttribute("AppName")]
        public string AppName { get; set; }
        
        [XmlAttribute("LaunchMode")]
        public string LaunchMode { get; set; }

        /// <summary>
        /// Init sets DateTime.MinValue. XmlSerializer writes the attribute in xs:dateTime text
        /// form.
        /// </summary>
        [XmlAttribute("InstallTime")]
        public DateTime InstallTime
        {
            get;
            set;
        }

        [XmlAttribute("RebootNeeded")]
        public bool RebootNeeded { get; set; }

        /// <summary>
        /// Serialized as an UpdateStatusList element with one Item child per entry. When the array
        /// is null, as after Init, the element is left out.
        /// </summary>
        [XmlArray("UpdateStatusList")]
        [XmlArrayItemAttribute("Item")]
        public UpdateStatusItem[] UpdateStatusList
        {
            get;
            set;
        }

        /// <summary>
        /// The lowercase property is written as the CheckForUpdatesResult element; a null value,
        /// the Init default, is omitted.
        /// </summary>
        [XmlElement(ElementName = "CheckForUpdatesResult")]
        public CheckForUpdatesResult checkForUpdatesResult { get; set; }

        /// <summary>
        /// Written as a child element rather than an attribute, and Init never sets it, so it
        /// starts at 0.
        /// </summary>
        [XmlElement(ElementName = "CachedInstallPercent")]
        public int CachedInstallPercent { get; set; }

        [XmlAttribute(AttributeName = "IsLaunchVantage")]
        public bool IsLaunchVantage { get; set; }

        public UpateTaskListInfo()
        {
            Init();
        }

        /// <summary>
        /// Resets every member except CachedInstallPercent, so calling it on a reused object keeps
        /// the last percent. AppName becomes null, and null attributes are omitted from the XML.
        /// IsLaunchVantage is the only flag reset to true.
        /// </summary>
        public void Init()
        {
            Stage = string.Empty;
            CreateTime = string.Empty ;
            IsFirstTimeScheduler = "false";
            CheckNotifyFlag = string.Empty ;
            UpdateStatusList = null;
            checkForUpdatesResult = null;
            SessionId = string.Empty;
            HistoryUpdated = false;
            AppName = null;
            LaunchMode = string.Empty;
            InstallTime = DateTime.MinValue;
            RebootNeeded = false;
            IsLaunchVantage = true;
        }
    }

    /// <summary>
    /// One package's install progress, written as an Item element inside UpdateStatusList.
    /// </summary>
    public sealed class UpdateStatusItem
    {
        /// <summary>
        /// The property is PackageID, but the XML attribute is spelled PackageId.
        /// </summary>
        [XmlAttribute("PackageId")]
        public string PackageID { get; set; }
        [XmlAttribute("Status")]
        public string Status { get; set; }

        [XmlAttribute("InstallTime")]
        public string InstallTime
        {
            get;
            set;
        }

        [XmlAttribute("MetricsRecorded")]
        public string MetricsRecorded
        {
            get;
            set;
        }

        [XmlAttribute("ReturnCode")]
        public string ReturnCode
        {
            get;
            set;
        }

        [XmlAttribute("InstallResultDescription")]
        public string InstallResultDescription
        {
            get;
            set;
        }

        [XmlAttribute("InstallerExecuted")]
        public string InstallerExecuted
        {
            get;
            set;
        }

        /// <summary>
        /// Status starts as the name of UpdateTaskStatus.pendingdownload produced by ToString,
        /// ReturnCode starts as "0", and both flags start as "false".
        /// </summary>
        public UpdateStatusItem()
        {
            PackageID = string.Empty;
            Status = UpdateTaskStatus.pendingdownload.ToString();
            InstallTime = string.Empty;
            MetricsRecorded = "false";
            ReturnCode = "0";
            InstallResultDescription = string.Empty;
            InstallerExecuted = "false";
        }
    }
}
