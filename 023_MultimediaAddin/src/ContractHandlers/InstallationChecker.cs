/*
 * Tells whether a package family is installed in a usable state for the current user by asking the
 * Windows PackageManager and checking each package's status. Three family names are kept as public
 * fields for callers.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Windows.Management.Deployment;

namespace MultimediaAddin.ContractHandlers
{
    public static class InstallationChecker
    {
        public static string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static string VantageBetaFamilyName = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        public static string SettingsForEnterpriseFamiliyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        /// <summary>
        /// Returns true at the first package whose status verifies. For VantageFamilyName only,
        /// packages with a major version below 10 or above 20 are skipped, so 9.x or 21.x fails
        /// while 10.x passes. Any exception is logged and gives false.
        /// </summary>
        public static bool IsPackageInstalled(string packageName)
        {
            try
            {
                PackageManager pm = new PackageManager();
                var packages = pm.FindPackagesForUser("", packageName);

                foreach (var package in packages)
                {
                    if (package.Status.VerifyIsOK())
                    {
                        LogUtil.Logger.Info("Current UI version: " + package.Id.Version.Major + "." + package.Id.Version.Minor + "." + package.Id.Version.Build);
                        if(String.Compare(packageName,VantageFamilyName)==0)
                        {
                            if(package.Id.Version.Major < 10 || package.Id.Version.Major > 20)
                            {
                                continue;
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsPackageInstalled failed: " + e.Message);
            }
            return false;
        }
    }
}
