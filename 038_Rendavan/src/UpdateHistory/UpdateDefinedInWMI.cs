using System.Collections.Generic;

namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// One update as the WMI class Evritra_SystemUpdate holds it (written for management tools).
    /// </summary>
    public class UpdateDefinedInWMI
    {
        public UpdateDefinedInWMI(string packageId, string version, string title, string packageType, string packageScope,
            string packageCategory, string source, string rebootType, string severity, string vendor, bool actionTaggingEnabled,
            string status, Dictionary<string, string> properties, int retryCount)
        {
            PackageId = packageId;
            Version = version;
            Title = title;
            PackageType = packageType;
            PackageScope = packageScope;
            PackageCategory = packageCategory;
            Source = source;
            RebootType = rebootType;
            Severity = severity;
            Vendor = vendor;
            ActionTaggingEnabled = actionTaggingEnabled;
            Status = status;
            Properties = properties;
            RetryCount = retryCount;
        }

        public string PackageId { get; }
        public string Version { get; }
        public string Title { get; }
        public string PackageType { get; }
        public string PackageScope { get; }
        public string PackageCategory { get; }
        public string Source { get; }
        public string RebootType { get; }
        public string Severity { get; }
        public string Vendor { get; }
        public bool ActionTaggingEnabled { get; }
        public string Status { get; }
        public Dictionary<string, string> Properties { get; }
        public int RetryCount { get; }
    }
}
