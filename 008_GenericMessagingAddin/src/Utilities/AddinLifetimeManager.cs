using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Counts the pieces of work (a desktop or SLRecs popup waiting for the user) that must keep the
    /// add-in loaded; the host is asked to keep it alive while the count is above zero.
    /// </summary>
    public class AddinLifetimeManager
    {
        private static readonly Lazy<AddinLifetimeManager> Instance = new Lazy<AddinLifetimeManager>(() => new AddinLifetimeManager());

        private int _count;

        private event SystemTimeOutHandler SystemTimeOut;

        /// <summary>Called when the add-in must end while a pop-up still waits for the user.</summary>
        public delegate void SystemTimeOutHandler();

        private AddinLifetimeManager()
        {
        }

        public static bool HasDesktopPopupInQueue { get; set; }

        public static bool HasSLRecsPopupInQueue { get; set; }

        public static AddinLifetimeManager GetInstance()
        {
            return Instance.Value;
        }

        public int Count => Volatile.Read(ref _count);

        public Task IncrementManualAsync()
        {
            if (Interlocked.Increment(ref _count) == 1)
            {
                AddinEnvironment.RequestKeepAlive();
            }
            LogUtil.Logger.Info($"AddinLifetimeManager: held {Count}");
            return Task.CompletedTask;
        }

        public void DecrementManual()
        {
            int left = Interlocked.Decrement(ref _count);
            if (left < 0)
            {
                Interlocked.Increment(ref _count);
                return;
            }
            if (left == 0)
            {
                AddinEnvironment.CancelKeepAlive();
            }
            LogUtil.Logger.Info($"AddinLifetimeManager: held {left}");
        }
    

        public void AddSystemTimeOutHandler(SystemTimeOutHandler handler)
        {
            SystemTimeOut += handler;
        }

        /// <summary>Drops the handlers of earlier pop-ups.</summary>
        public void Reset()
        {
            SystemTimeOut = null;
        }

        /// <summary>Tells the waiting pop-ups that the add-in is ending.</summary>
        public void RaiseSystemTimeOut()
        {
            SystemTimeOut?.Invoke();
        }
    }
}
