using System;
using System.IO;
using Rendavan.Environment;

namespace Rendavan.Engine
{
    /// <summary>
    /// Process settings the installers rely on.
    /// </summary>
    public static class Utilities
    {
        private static string savedTmp;

        /// <summary>
        /// true: points TMP and TEMP of this process at the engine's own temp folder, so installers
        /// that unpack into TMP do not depend on the user's; false: puts the former value back.
        /// </summary>
        public static void SetEnvironmentVariableTMP(bool useEngineFolder)
        {
            if (useEngineFolder)
            {
                string folder = Path.Combine(EnvironmentManager.GetAppDataFolder(), "temp");
                Directory.CreateDirectory(folder);
                if (savedTmp == null)
                {
                    savedTmp = System.Environment.GetEnvironmentVariable("TMP") ?? string.Empty;
                }
                System.Environment.SetEnvironmentVariable("TMP", folder);
                System.Environment.SetEnvironmentVariable("TEMP", folder);
            }
            else if (savedTmp != null)
            {
                System.Environment.SetEnvironmentVariable("TMP", savedTmp.Length == 0 ? null : savedTmp);
                System.Environment.SetEnvironmentVariable("TEMP", savedTmp.Length == 0 ? null : savedTmp);
                savedTmp = null;
            }
        }
    }
}
