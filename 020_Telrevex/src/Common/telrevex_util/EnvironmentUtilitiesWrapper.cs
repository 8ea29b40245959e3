using Telrevex.Util;

namespace Common.telrevex_util
{
    /// <summary>
    /// EnvironmentUtilities behind an interface, so callers can be given another answer.
    /// </summary>
    public class EnvironmentUtilitiesWrapper : IEnvironmentUtilitiesWrapper
    {
        /// <summary>
        /// True when the LE app is installed and the consumer app is not.
        /// </summary>
        public bool IsOnlyVantageLEInstalled()
        {
            return EnvironmentUtilities.IsVantageLEInstalled() && !EnvironmentUtilities.IsVantageInstalled();
        }
    }
}
