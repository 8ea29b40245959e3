/*
 * Abstracts looking up a string setting by its name for implementers.
 */
namespace SecurityCenter.Utilities
{
    public interface IAddinCloudSettings
    {
        string GetSetting(string settingName);
    }
}
