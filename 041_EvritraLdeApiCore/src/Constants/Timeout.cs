namespace Evritra.LdeApi.Core.Constants
{
    /// <summary>
    /// All values are in milliseconds, for example 120 * 1000 = 120000.
    /// </summary>
    public static class Timeout
    {
        public const int LsdkInitialize = 120 * 1000; /* 120 sec */
        public const int LsdkProbeDevices = 35 * 1000; /*  35 sec */

        public const int LdeApiServerFinalization = 60 * 1000; /* 60 sec */

        /// <summary>
        /// Min gap between UAC prompts, in milliseconds
        /// </summary>
        public const int UacPromptMinInterval = 500; /* 500 msec */
    }
}
