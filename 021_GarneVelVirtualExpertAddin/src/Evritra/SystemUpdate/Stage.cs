/*
 * Names the two system update stages: package download and package install.
 */
namespace Evritra.SystemUpdate
{
    public enum Stage
    {
        DownloadPackages,
        InstallPackages
    }
}
