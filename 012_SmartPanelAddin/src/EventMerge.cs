/*
 * Debounces bursts of events into one callback, using a single shared one-shot timer. Each
 * AddEvent restarts a one-second countdown, so calls at 0, 0.4 and 0.9 seconds produce one
 * callback about 1.9 seconds in.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using System.Timers;

namespace SmartPanelAddin
{
    class EventMerge
    {
        Action _callback = null;
        readonly object _timerObj = new Object();

        readonly Timer _timer = new Timer();

        private EventMerge()
        {
            _timer.Elapsed += new ElapsedEventHandler(OnTimerTrigger);
            _timer.Interval = 1000;
            _timer.AutoReset = false;
            _timer.Enabled = false;
        }

        public static EventMerge GetInstance()
        {
            return _instance;
        }

        public void RegisteryCallback(Action callback)
        {
            lock (_timerObj)
            {
                _callback = callback;
            }
        }

        public void AddEvent()
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The callback runs inside the
        /// lock, so RegisteryCallback waits until a running callback returns.
        /// </summary>
        private void OnTimerTrigger(object sender, ElapsedEventArgs e)
        {
            lock (_timerObj)
            {
                Action callback = _callback;
                if (callback == null)
                {
                    return;
                }
                callback();
            }
        }

        static readonly EventMerge _instance = new EventMerge();
    }
}
