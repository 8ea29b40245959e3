using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;

namespace Common.Utils
{
    /// <summary>
    /// Wrapper for different Telemetry Metrics Settings.
    /// </summary>
    public class MetricsPolicy
    {
        /// <summary>
        /// Value from Registry Key: HKEY_USERS\SID\Software\Evritra\VantageService\EvritraWelcomeMetrics
        /// </summary>
        public bool UserToggle { get; set; }

        /// <summary>
        /// Value from GPO(Group Policy) Setting, if present
        /// </summary>
        public bool? GpToggle { get; set; }


        /// <summary>
        /// When the GPO Toggle is present, it decides the result.
        /// Otherwise the User Toggle decides it.
        /// </summary>
        public bool IsToggleDisabled()
        {
            // A GPO value overrides the user value. For example, GpToggle=null with
            // UserToggle=false is disabled, and GpToggle=true with UserToggle=false is enabled.
            return (GpToggle.HasValue && (GpToggle == false)) || 
                   (!GpToggle.HasValue && !UserToggle);
        }

        /// <param name="addinContext"></param>
        /// <param name="enforced">Under enforced case, metrics will follow the GPO setting. Otherwise, GPO setting will be ignored</param>
        public bool IsMetricsAllowed(IAddinContext addinContext, bool enforced)
        {
            // In enforced mode the user toggle is ignored. Consumer Vantage always allows metrics,
            // and otherwise only an explicit GPO false blocks them.
            if (enforced)
            {
                if (addinContext.GetVantageInstalledState().Consumer)
                {
                    Logger.Trace("Found Consumer Vantage is Installed, Follow its strategy!");
                    return true;
                }

                Logger.Trace("Found Consumer Vantage is not Installed, Follow Commercial's strategy!");

                return !(GpToggle.HasValue && GpToggle == false);
            }

            return !IsToggleDisabled();
        }
    }
}
