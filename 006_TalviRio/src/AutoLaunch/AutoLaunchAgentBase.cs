/*
 * Provides two checks for auto-launch agents: whether the machine is still in its first hour after
 * setup, and whether the configured app package is installed for the current user. Derived classes
 * must assign machineInfoAgent and oobeAgent before calling IsWithinOobeOneHour, because the
 * constructor leaves both unset. Quiet time is resolved from three sources in order: a live
 * request, then the registry, then the first-run date.
 */
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.AutoLaunch.Service;
using TalviRio.Utilities;
using System;
using Windows.Management.Deployment;

namespace TalviRio.AutoLaunch
{
    public class AutoLaunchAgentBase
    {
        private readonly string VantagePackageName = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        public AutoLaunchAgentBase()
        {
        }

        protected IMachineInfoProvider machineInfoAgent;
        protected IOobeAgent oobeAgent;

        /// <summary>
        /// check if ooobe request or registry settings say Evritra Kona is in Quiet Time
        /// </summary>
        /// <returns>ooobe 1hour period</returns>
        protected bool IsWithinOobeOneHour()
        {
            bool? isQuietTime = oobeAgent.RequestIsQuietTime();

            if (!isQuietTime.HasValue)
            {
                // A null answer from the request falls through to the registry value.
                isQuietTime = oobeAgent.ReadIsQuietTimeRegistry();
            }

            if (!isQuietTime.HasValue)
            {
                DateTimeOffset machineInfoFirstRunDate = machineInfoAgent.FirstRunDate;
                Logger.Log(Logger.Level.Info, string.Format("AutoLaunch: Machine Info OOBE time is {0}", machineInfoFirstRunDate));
                // MinValue marks an unknown first-run date, which counts as outside quiet time.
                // Example: a first run 40 minutes ago gives about 0.67 hours, which is within the
                // hour.
                if (machineInfoFirstRunDate > DateTimeOffset.MinValue)
                {
                    isQuietTime = (DateTime.Now - machineInfoFirstRunDate).TotalHours <= 1;
                }
                else
                {
                    isQuietTime = false;
                }
            }

            // Every branch above assigns a value, so reading Value here cannot throw.
            return isQuietTime.Value;
        }

        /// <summary>
        /// Check whether Kona Vantage already installed
        /// </summary>
        /// <returns>
        /// Kona Vantage already installed or not
        /// </returns>
        protected bool IsVantageInstalled()
        {
            bool result = false;
            try
            {
                // An empty user security ID asks for packages of the current user.
                var currentPackages = new PackageManager().FindPackagesForUser(string.Empty, VantagePackageName);

                if (currentPackages != null)
                {
                    foreach (var pkg in currentPackages)
                    {
                        // Family names are compared without regard to case.
                        if (VantagePackageName.ToLowerInvariant().CompareTo(pkg.Id.FamilyName.ToLowerInvariant()) == 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception from the package query is swallowed, so a failure reads as not
            // installed.
            return result;
        }
    }
}
