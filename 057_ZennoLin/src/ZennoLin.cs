/*
 * Launches the packaged app through its protocol URI, but only when its package is found for the
 * current user and no process with the configured name belongs to that package. LaunchVantageAsync
 * runs the installed check, then the running check, and only then asks Windows to open the URI.
 * Every step catches its exceptions, so any failure reads as false: not installed, not running, or
 * not launched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Management.Deployment;
using Evritra.VantageService.Utilities.WinRTHelper;

namespace ZennoLin
{
    class ZennoLin
    {
        private static readonly string VantageProcessName = "GarneVel";

        private static readonly string VantageProtocal = "evritra-vantage3:PARAM?launchMode=AutoLaunch";

        /// <summary>
        /// Package family name, matched without regard to case in IsVantageInstalled but exactly in
        /// IsVantageRunning.
        /// </summary>
        private static readonly string VantagePackageName = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        public static async Task<bool> LaunchVantageAsync()
        {
            bool launchSuccess = false;
            try
            {
                // The && short-circuits, so the process scan runs only once the package is found.
                if (IsVantageInstalled() && !IsVantageRunning())
                {
                    Uri deepLink = new Uri(VantageProtocal);

                    var opt = new Windows.System.LauncherOptions();
                    // Setting the family name ties the URI to this package rather than to any
                    // handler of the scheme.
                    opt.TargetApplicationPackageFamilyName = VantagePackageName;

                    // True only when Windows reports the launch; if either check fails, false is
                    // returned without launching.
                    launchSuccess = await Windows.System.Launcher.LaunchUriAsync(deepLink, opt);
                }
                
            }
            catch (Exception)
            {
            }

            return launchSuccess;
        }

        private static bool IsVantageInstalled()
        {
            bool isInstalled = false;
            try
            {
                PackageManager packageManager = new PackageManager();
                IEnumerable<Windows.ApplicationModel.Package> packages = packageManager.FindPackagesForUser(string.Empty, VantagePackageName);
                if (packages != null)
                {
                    foreach (var pack in packages)
                    {
                        if (VantagePackageName.ToLowerInvariant().CompareTo(pack.Id.FamilyName.ToLowerInvariant()) == 0)
                        {
                            isInstalled = true;
                            break;
                        }
                    }
                }               
            }
            catch (Exception)
            {
            }

            return isInstalled;
        }

        private static bool IsVantageRunning()
        {
            bool isRunning = false;
            try
            {
                Process[] processes = Process.GetProcessesByName(VantageProcessName);
                foreach (var p in processes)
                {
                    // A matching process name alone could belong to an unrelated executable, so
                    // the package family name of the process ID must also match.
                    if (WinRtUtil.GetPackageFamilyName((uint)p.Id) == VantagePackageName)
                    {
                        isRunning = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isRunning;
        }
    }
}
