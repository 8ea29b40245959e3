using System;

using Evritra.VantageService.Utilities.LogUtil;

namespace NormeVik.Core.Utils
{
    /// <summary>
    /// OS version helper that never throws.
    /// </summary>
    public static class OsInfoUtils
    {
        /// <summary>
        /// Retrieves the OS information
        /// </summary>
        /// <returns>A readable string with the OS information</returns>
        public static string GetOsVersion()
        {
            try
            {
                return Environment.OSVersion.ToString();
            }
            catch (Exception e)
            {
                // On failure the error is logged and the fixed text "Unknown" is returned instead.
                Logger.Error("Exception in OsInfoUtils.GetOsVersion: " + e.Message);
                return "Unknown";
            }
        }
    }
}
