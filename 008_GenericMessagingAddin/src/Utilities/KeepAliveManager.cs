using System;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Keeps the add-in loaded until a deadline: the first call asks the host to keep it alive, and a
    /// timer gives the request back when the deadline passes. A later call moves the deadline out
    /// (or, with force, to exactly the new time).
    /// </summary>
    public class KeepAliveManager
    {
        public const int MinKeepAliveMinutes = 5;

        private static readonly Lazy<KeepAliveManager> Instance = new Lazy<KeepAliveManager>(() => new KeepAliveManager());

        private readonly object _lock = new object();
        private Timer _timer;
        private DateTime _deadline = DateTime.MinValue;
        private bool _holding;

        private KeepAliveManager()
        {
        }

        public static KeepAliveManager GetInstance()
        {
            return Instance.Value;
        }

        public DateTime Deadline
        {
            get { lock (_lock) { return _deadline; } }
        }

        public void SetKeepAliveTime(int minutes, bool force)
        {
            lock (_lock)
            {
                var deadline = DateTime.Now.AddMinutes(minutes);
                if (!force && deadline <= _deadline)
                {
                    return;
                }
                _deadline = deadline;
                if (!_holding)
                {
                    _holding = AddinEnvironment.RequestKeepAlive();
                }
                if (_timer == null)
                {
                    _timer = new Timer(_ => Expire(), null, Timeout.Infinite, Timeout.Infinite);
                }
                _timer.Change(TimeSpan.FromMinutes(Math.Max(0, minutes)), Timeout.InfiniteTimeSpan);
            }
        }

        private void Expire()
        {
            lock (_lock)
            {
                if (DateTime.Now < _deadline || !_holding)
                {
                    return;
                }
                _holding = false;
                AddinEnvironment.CancelKeepAlive();
                LogUtil.Logger.Info("KeepAliveManager: keep-alive time is over");
            }
        }
    }
}
