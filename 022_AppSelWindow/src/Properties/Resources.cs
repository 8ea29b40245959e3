using System.Globalization;
using System.Resources;

namespace AppSelWindow.Properties
{
    /// <summary>
    /// The picker's texts, read from Resources.resx (embedded as AppSelWindow.Properties.Resources).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("AppSelWindow.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string strtitle => ResourceManager.GetString("strtitle", Culture);

        internal static string strstandaloneapp => ResourceManager.GetString("strstandaloneapp", Culture);

        internal static string strstoreapp => ResourceManager.GetString("strstoreapp", Culture);

        internal static string waringinfo => ResourceManager.GetString("waringinfo", Culture);

        internal static string waringInfoForBY => ResourceManager.GetString("waringInfoForBY", Culture);
    }
}
