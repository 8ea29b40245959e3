/*
 * Short command-line switch strings, "-a" and "-u", for the admin and user run modes.
 */
namespace Evritra.LdeApi.Core.Constants
{
    public static class LauncherParameters
    {
        public const string RunAsAdmin = "-a";
        public const string RunAsUser = "-u";
    }
}
