using System.Threading;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Counts the contract requests of clients that are being answered; the add-in is not
    /// unloaded while one runs.
    /// </summary>
    public static class ContractAgent
    {
        private static int _runningRequests;

        public static void RequestStarted() => Interlocked.Increment(ref _runningRequests);

        public static void RequestFinished() => Interlocked.Decrement(ref _runningRequests);

        public static bool CheckThirdRequestRunning() => Volatile.Read(ref _runningRequests) > 0;
    }
}
