/*
 * File-list categories with fixed values 0 through 5.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum FileListType
    {
        Installer = 0,
        License = 1,
        Readme = 2,
        External = 3,
        ExtrasImage = 4,
        AppIcon = 5
    }
}
