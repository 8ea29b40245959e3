/*
 * Wraps the add-in environment's keep-alive so repeated KeepAlive calls request it only once until
 * it is cancelled.
 */
using Evritra.VantageService.Utilities.Addin;

namespace NormeVik.Services
{
    public static class AddinLifeCycleManager
    {
        private static bool _keepAlive = false;

        public static void KeepAlive()
        {
            if (!_keepAlive)
            {
                AddinEnvironment.RequestKeepAlive();
                _keepAlive = true;
            }
        }

        /// <summary>
        /// Clears the flag first, so the next KeepAlive requests again.
        /// </summary>
        public static void CancelKeepAlive()
        {
            _keepAlive = false;
            AddinEnvironment.CancelKeepAlive();
        }
    }
}
