// Stand-in for the Windows Runtime class Windows.System.Launcher, which exists only on Windows.
// No handler for Windows URIs such as "ms-settings:" is registered here, so a launch reports false.
using System;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            return Task.FromResult(false);
        }

        // Added for 028_DraneVo's LauncherWrapper and MSStore: no app is registered here either.
        public static Task<bool> LaunchUriAsync(Uri uri, LauncherOptions options)
        {
            return Task.FromResult(false);
        }

        public static Task<LaunchQuerySupportStatus> QueryUriSupportAsync(Uri uri, LaunchQuerySupportType launchQuerySupportType, string packageFamilyName)
        {
            return Task.FromResult(LaunchQuerySupportStatus.AppNotInstalled);
        }
    }
}
