/*
 * Debounces bursts of events through one shared instance: each AddEvent restarts a 300 ms one-shot
 * timer, so the registered callback runs once, on a timer thread, after 300 ms pass with no new
 * event.
 */
using System;
using System.Timers;

namespace SmartNoiseCancelledAddin
{
    class EventMerge
    {
        private static readonly EventMerge _instance = new EventMerge();
        private Action _callback;
        readonly object _timerObj = new object();
        readonly Timer _timer = new Timer();
        private EventMerge()
        {
            _timer.Elapsed += OnTimerTrigger;
            _timer.Interval =   300;
            // One-shot: the timer fires once per restart and does not repeat.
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
            // Stop then Start resets the countdown, so events at 0 ms and 200 ms give one callback
            // at 500 ms.
            _timer.Stop();
            _timer.Start();
        }

        private void OnTimerTrigger(Object sender, ElapsedEventArgs e)
        {
            // The lock shared with registration means a callback swap waits for a running callback
            // to finish.
            lock (_timerObj)
            {
                var cb = _callback;
                cb?.Invoke();
            }
        }
    }
}
