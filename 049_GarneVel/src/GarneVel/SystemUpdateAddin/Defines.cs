namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Retries of a manual check that found nothing.
    /// </summary>
    public static class Defines
    {
        public const uint RETRY_MAX_TIMES = 3;

        /// <summary>
        /// Milliseconds between two tries.
        /// </summary>
        public const int DEFAULT_RETRY_INTERVAL = 10000;
    }
}
