using System;
using System.IO;

namespace Evritra.VantageService.Utilities
{
    /// <summary>
    /// Where the service keeps its data: ConfigurationRoot ends with a separator, as its callers
    /// append names to it.
    /// </summary>
    public static class VantageConfigUtil
    {
        public static string ConfigurationRoot { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage") + Path.DirectorySeparatorChar;

        public static string AddinConfigRoot { get; } = Path.Combine(ConfigurationRoot, "AddinData");
    }
}
