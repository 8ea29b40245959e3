/*
 * Holds the setting key names for the disk analyzer, large file finder and duplicate file finder.
 * Each group has its own fixed prefix, so a shared name such as LastScanTime becomes a different
 * key for each feature.
 */
namespace SmartPerformanceUserAddin
{
    public static class DiskAnalyzerSettingKeys
    {
        public const string LastScanTime = "DSAZLastScanTime";
        public const string LastScanResultIsReset = "DSAZLastScanResultIsReset";
        public const string LastScanLocationType = "DSAZLastScanLocationType";
        public const string LastScanLocation = "DSAZLastScanLocation";
    }

    public static class LargeFileFinderSettingKeys
    {
        public const string LastScanTime = "BGFFLastScanTime";
        /// <summary>
        /// Only the large file finder stores a scan size, and only the duplicate finder stores scan
        /// categories; the duplicate finder has no location keys.
        /// </summary>
        public const string LastScanSize = "BGFFLastScanSize";
        public const string LastScanResultIsReset = "BGFFLastScanResultIsReset";
        public const string LastScanLocationType = "BGFFLastScanLocationType";
        public const string LastScanLocation = "BGFFLastScanLocation";
    }

    public static class DuplicateFileFinderSettingKeys
    {
        public const string LastScanTime = "DUFFLastScanTime";
        public const string LastScanCategories = "DUFFLastScanCategories";
        public const string LastScanResultIsReset = "DUFFLastScanResultIsReset";
    }
}
