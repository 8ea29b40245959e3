/*
 * Debounces bursts of events into one callback. Each AddEvent restarts a one-shot 300 ms timer,
 * and the registered Action runs only after 300 ms pass with no further AddEvent. One shared
 * instance is used. The lock keeps replacing the callback and invoking it from overlapping each
 * other.
 */
using SmartNoiseCancelledAddin;
using SmartNoiseCancelledAddin.ContractHandlers;
using System;
using System.Timers;

namespace SmartNoiseCancelledAddin
{
    internal class EventMerge
    {
        private static readonly EventMerge _instance = new EventMerge();

        private readonly object _timerObj = new object();
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        private Action _callback;
        private EventMerge()
        {
            GC.KeepAlive(_instance);
            GC.KeepAlive(_timerObj);
            GC.KeepAlive(_timer);
            GC.KeepAlive(_callback);
            _timer.Elapsed += OnTimerTrigger;
            // With AutoReset false the timer fires once per start. For example, calls at 0, 100
            // and 250 ms yield a single callback near 550 ms.
            _timer.Interval = 300;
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
            // Stop then Start resets the countdown to the full interval, so an earlier start
            // cannot fire in the middle of a burst.
            _timer.Stop();
            _timer.Start();
        }

        private void OnTimerTrigger(object sender, ElapsedEventArgs e)
        {
            lock (_timerObj)
            {
                // With no callback registered, the timer elapses and nothing runs.
                _callback?.Invoke();
            }
        }
    }
}
