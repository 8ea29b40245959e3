/*
 * Holds shared names for the support schedules: the folder of the running assembly, the
 * health-report schedule name, two registry key paths, and the value names read or written under
 * them. The Info* names belong with the Support key. The HR* names belong with regHealthReportKey,
 * which is the parent of that Support key.
 */
using System.IO;
using System.Reflection;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Net.Http;
using Evritra.VantageService.Utilities.Contract;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace MultimediaAddin.ContractHandlers.Support
{
    public static class ScheduleDef
    {
        /// <summary>
        /// Computed once, when the class is first used, from the location of the assembly that
        /// contains this code.
        /// </summary>
        public static readonly string AssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location);
        public const string HealthReportScheduleName = @"EvritraSupportHealthReportSchedule";
        public const string regSupportKey = @"SOFTWARE\Evritra\VantageService\AddinData\MultimediaAddin\Support";
        public const string regInfoWarranty = @"InfoWarranty";

        public const string regInfoBatteryWarranty = @"InfoBatteryWarranty";

        public const string regInfoSmartOrders = @"InfoSmartOrders";

        public const string regInfoHardwareScan = @"InfoHardwareScan";

        public const string regInfoSUUpdate = @"InfoSUUpdate";

        public const string regInfoSecurity = @"InfoSecurity";

        public const string regInfoWiFiSecurity = @"InfoWiFiSecurity";

        public const string regRequestUrl = "RequestUri";
        /// <summary>
        /// Same path as regSupportKey without its final Support segment.
        /// </summary>
        public const string regHealthReportKey = @"SOFTWARE\Evritra\VantageService\AddinData\MultimediaAddin";
        public const string regHRInit = @"HRInit";
        public const string regHRValue = @"HRValue";
        public const string regHRNextTime = @"HRNextTime";
        public const string regHRRunTime = @"HRRunTime";
        public const string regHRRunTimestamp = @"HRRunTimestamp";

        public const string regInfoBatteryInformation = @"InfoBatteryInformation";
    }
}
