using System;

namespace NormeVik.Core.Utils
{
    public static class AddinInfoUtils
    {
        /// <summary>
        /// Retrives the addin version
        /// </summary>
        /// <returns>A string with the addin version</returns>
        public static string GetAddinVersion()
        {
            // Reads the version of the assembly that contains this class, not the version of the
            // calling assembly.
            var version = typeof(AddinInfoUtils).Assembly.GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }
    }
}
