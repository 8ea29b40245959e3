namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// Reads and writes registry values named by their full path (HKEY_LOCAL_MACHINE\..., HKCU\...).
    /// </summary>
    public interface IRegistryQuery
    {
        string QueryValue(string keyPath, string valueName, bool isWow6432 = false);

        bool DeleteValue(string keyPath, string valueName, bool isWow6432 = false);

        bool DeleteKey(string keyPath, bool isWow6432 = false);

        string[] QuerySubKeys(string keyPath, bool isWow6432 = false);

        bool WriteValue(string keyPath, string valueName, object value, bool isWow6432 = false, RegistryValueType type = RegistryValueType.String);
    }
}
