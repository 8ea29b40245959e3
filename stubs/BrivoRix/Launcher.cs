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
    }
}
