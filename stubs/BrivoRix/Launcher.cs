// Stand-in for the Windows Runtime class Windows.System.Launcher, which exists only on Windows: a URI is
// handed to this machine's handler for it (xdg-open); where there is none, or it fails, a launch reports
// false.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var process = Process.Start(new ProcessStartInfo("xdg-open", uri.OriginalString) { UseShellExecute = false }))
                    {
                        process.WaitForExit();
                        return process.ExitCode == 0;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        // Added for 028_DraneVo's LauncherWrapper and MSStore: the options name no app here.
        public static Task<bool> LaunchUriAsync(Uri uri, LauncherOptions options)
        {
            return LaunchUriAsync(uri);
        }

        public static Task<LaunchQuerySupportStatus> QueryUriSupportAsync(Uri uri, LaunchQuerySupportType launchQuerySupportType, string packageFamilyName)
        {
            return Task.FromResult(LaunchQuerySupportStatus.AppNotInstalled);
        }
    }
}
