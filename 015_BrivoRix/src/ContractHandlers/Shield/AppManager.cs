/*
 * Lists installed applications from a known shell folder and launches VPN clients.
 * GetAppsFromShellFolder turns each folder item, in parallel, into an AppInfo holding its name,
 * its parsing name as Id and its thumbnail as base64. GetAllApps then drops blank names, keeps one
 * entry per name and sorts by name.
 */
using BrivoRix.Common;
using BrivoRix.PayloadTypes;
using Microsoft.WindowsAPICodePack.Shell;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;

namespace BrivoRix.ContractHandlers.Shield
{
    public class AppManager : IAppManager
    {
        public IEnumerable<AppInfo> GetAllApps()
        {
            try
            {
                // These steps are deferred and run when the caller enumerates the result, outside
                // this try block. Because the list is filled in parallel, which of two same-named
                // apps First keeps can vary between calls.
                return GetAppsFromShellFolder()
                    .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Name))
                    .GroupBy(p => p.Name)
                    .Select(p => p.First())
                    .OrderBy(p => p.Name);
            }

            catch (Exception ex)
            {
                Logger.Error("exception at AppManager GetAllApps method - " + ex.Message);
                return new List<AppInfo>();
            }
        }

        public void LaunchApp(VpnClient vpnClient)
        {
            // The caller does not await this task, so exceptions thrown inside it never reach the
            // caller.
            Task.Run(async () =>
            {
                if (vpnClient.VPNType == Vpntype.Windows)
                {
                    await Launcher.LaunchUriAsync(new Uri("ms-settings:network-vpn"));
                }
                else
                {
                    Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), " shell:appsFolder\\" + vpnClient.Id)?.Dispose();
                }
            });
        }

        private IEnumerable<AppInfo> GetAppsFromShellFolder()
        {
            List<AppInfo> apps = new List<AppInfo>();
            try
            {
                // The using covers the whole Parallel.ForEach statement, so the folder is disposed
                // only after every item has been processed.
                using (var appsFolder = KnownFolderHelper.FromKnownFolderId(new Guid("{1e87508d-89c2-42f0-8a7e-645a0f50ca58}")))
                Parallel.ForEach(appsFolder, app =>
                {
                    using (app)
                    using (var thumbnail = app.Thumbnail.Bitmap)
                    {
                        var appInfo = new AppInfo()
                        {
                            Name = app.Name,
                            Id = app.ParsingName,
                            Icon = AppLibraryHelpers.ImageToBase64(thumbnail)
                        };
                        lock (apps)
                        {
                            apps.Add(appInfo);
                        }
                    }
                });
            }
            catch(Exception ex)
            {
                // Parallel.ForEach rethrows iteration failures as an AggregateException; items
                // added before the loop stopped are still returned.
                Logger.Error("exception at AppManager GetAppsFromShellFolder method - " + ex.Message);
            }
            return apps;
        }
    }
}
