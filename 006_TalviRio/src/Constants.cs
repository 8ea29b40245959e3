using System;
using System.Collections.Generic;
using System.IO;

namespace TalviRio
{
    /// <summary>
    /// Where the support documents lie on this machine: manuals and warranty terms sit under
    /// %PROGRAMDATA%\Evritra.
    /// </summary>
    public static class Constants
    {
        private static string EvritraData => Path.Combine(Environment.ExpandEnvironmentVariables("%PROGRAMDATA%"), "Evritra");

        public static class UserManualDirectories
        {
            public static string Windows10ThinkLocation => Path.Combine(EvritraData, "UserManuals");

            public static string EvritraNotebookLocation => Path.Combine(EvritraData, "NotebookManuals");

            public static string LegacyThinkLocation => Path.Combine(EvritraData, "UserGuide");
        }

        public static class WarrantyLocations
        {
            public static readonly string WarrantyFileName = "WarrantyTerms.pdf";

            public static List<string> AllWarrantyDirectories => new List<string>
            {
                Path.Combine(EvritraData, "Warranty"),
                Path.Combine(EvritraData, "Vantage", "Warranty")
            };
        }
    }
}
