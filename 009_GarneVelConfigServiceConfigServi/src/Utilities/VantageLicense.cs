namespace GarneVel.Utilities.CVHelper
{
    /// <summary>
    /// Licence settings the cloud config carries under "vantage-license-settings". This part only
    /// reads them into the config; it holds no key and makes no licence decision.
    /// </summary>
    public static class VantageLicense
    {
        public class ClientLicenseSetting
        {
        }
    }
}
