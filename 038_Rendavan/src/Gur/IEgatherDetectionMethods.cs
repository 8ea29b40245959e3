namespace Rendavan.Gur
{
    /// <summary>
    /// The detection rules evaluated against the gathered system data (EgatherDetectionMethods).
    /// </summary>
    public interface IEgatherDetectionMethods
    {
        bool EvalAddRemovePrograms(string[] productIDs);
        bool EvalBiosByLevel(string[] levelPatterns);
        bool EvalBiosDate(string[] dates);
        bool EvalDriverByServiceNameByVersion(string serviceName, string versionPattern, string date);
        bool EvalDriverByServiceNameByLevel(string serviceName, string levelPattern, string date);
        bool EvalDriverByFileByVersion(string file, string versionPattern, string date);
        bool EvalDriverByFileByLevel(string file, string levelPattern, string date);
        string HexVersionConverter(string version);
        bool CompareInfoByLevel(string pattern, string date, string version, string timestampdate);
        bool EvalDriverVersionByHardwareIDByLevel(string[] hardwareId, string pattern, string date, ref bool isInboxDriver, ref string matchedHardwareId);
        bool CompareInfoByVersion(string pattern, string date, string version, string timestampdate);
        bool EvalDriverVersionByHardwareIDByVersion(string[] hardwareId, string pattern, string date, ref bool isInboxDriver, ref string matchedHardwareId);
        bool EvalFirmwareVersionByHardwareIDsByVersion(string[] hardwareIds, string pattern, bool hexVersion);
        bool IsHexVersion(string hexVersion);
        bool EvalEmbeddedControllerVersionByVersion(string[] versionPatterns);
        bool EvalEmbeddedControllerVersionByLevel(string[] levelPatterns);
        bool EvalWindowsBuildVersionByVersion(string[] versionPatterns);
        bool EvalWindowsBuildVersionByLevel(string[] levelPatterns);
        bool EvalHDDByVersion(string model, string[] versionPatterns);
        bool EvalHDDByLevel(string model, string[] levelPatterns);
        bool EvalHDDByVersion(string model, string versionPattern);
        bool EvalHDDByLevel(string model, string levelPattern);
        bool EvalOs(string[] oSs);
        bool EvalOsLangs(string[] osLangs);
        bool EvalOsNLangs(string[] osLangs);
        bool EvalPnPID(string[] pnpIDs);
        bool EvalSupportedSystems(string[] systems);
        bool EvalSystemVendor(string[] vendors);
        bool EvalCPU(string[] cpus);
    }
}
