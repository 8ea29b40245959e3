using Evritra.VantageService.Utilities.RegistryUtil;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Group policies read without a wrapper instance.
    /// </summary>
    public static class ADPolicyAgent
    {
        /// <summary>
        /// The policy that turns off the run-once update task; null when not set.
        /// </summary>
        public static bool? RunOnceDisabled
        {
            get
            {
                string value = new RegistryHelper().QueryValue(ADPolicyAgentWrapper.PolicyKey, "RunOnceDisabled");
                return string.IsNullOrEmpty(value) ? (bool?)null : value == "1" || value.ToLowerInvariant() == "true";
            }
        }
    }
}
