/*
 * Lists the information items to hide for each module: the keys are module ids and the values are
 * item names.
 */
using System.Collections.Generic;
using NormeVik.Core.Modules.Util;

namespace NormeVik.Core.Constants
{
    public static class InformationConstants
    {
        public static readonly string MEMORY_MAX_SPEED_TEST = "MAX_SPEED";
        public static readonly string CHEMISTRY = "CHEMISTRY";
        /// <summary>
        /// Keys are upper-cased with the invariant culture, so a lookup must upper-case the module
        /// id the same way or it will miss. The field is not readonly, so it can be replaced at run
        /// time.
        /// </summary>
        public static Dictionary<string, List<string>> InformationListToHide = new Dictionary<string, List<string>>()
        {
            {
                ModuleInformation.MemoryId.ToUpperInvariant(),
                new List<string>()
                {
                    MEMORY_MAX_SPEED_TEST
                }
            },
            {
                ModuleInformation.BatteryId.ToUpperInvariant(),
                new List<string>()
                {
                    CHEMISTRY
                }
            }
        };
    }
}
