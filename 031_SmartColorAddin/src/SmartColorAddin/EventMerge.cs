/*
 * Debounces bursts of events into one callback. Each accepted AddEvent restarts a one-shot 300 ms
 * timer, and the registered callbacks run once the timer finally elapses, on a thread-pool thread.
 * A pending integer parameter keeps the latest accepted value, except that a pending high-level
 * event blocks ordinary ones until the timer has fired. Callbacks run while _timerObj is held, so
 * registration and AddEvent calls from other threads wait for them to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace SmartColorAddin
{
    class EventMerge
    {
        private System.Action _callback;
        private System.Action<int> _callbackWithParam;
        private int _pendingParam = 0;
        private bool _highLevelEvent = false;
        public System.Timers.Timer _timer = new System.Timers.Timer();

        public EventMerge()
        {
            GC.KeepAlive(_instance);
            GC.KeepAlive(_timerObj);
            GC.KeepAlive(this._timer);
            GC.KeepAlive(this._callback);
            _timer.Elapsed += new ElapsedEventHandler(OnTimerTrigger);
            _timer.Interval = 300;
            _timer.AutoReset = false;
            _timer.Enabled = false;
        }

        public static EventMerge GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Registering a plain callback leaves any parameter callback in place, so both can run on
        /// the same tick.
        /// </summary>
        public void RegisteryCallback(System.Action callback)
        {
            lock(_timerObj)
            {
                this._callback = callback;
            }
        }

        public void RegisteryCallback(System.Action<int> callback)
        {
            lock(_timerObj)
            {
                // Registering a parameter callback clears the plain one.
                this._callbackWithParam = callback;
                this._callback = null;
            }
        }

        public void AddEvent()
        {
            lock (_timerObj)
            {
                // Resets the parameter to 0 but leaves a pending high-level flag set.
                this._pendingParam = 0;
            }
            this._timer.Stop();
            this._timer.Start();
        }

        public void AddEvent(int param, bool highLevelEvent = false)
        {
            lock (_timerObj)
            {
                // Example: AddEvent(2, true) at 0 ms, then AddEvent(5) at 100 ms. The second call
                // returns without restarting the timer, which fires at 300 ms with 2. Two ordinary
                // calls at 0 and 200 ms instead fire once, at 500 ms, with the second value.
                if (this._highLevelEvent == true && highLevelEvent == false)
                {
                    LogUtil.Logger.Info($"event:{this._pendingParam} is high level, ignore event:{param}...");
                    return;
                }

                this._pendingParam = param;
                this._highLevelEvent = highLevelEvent;
            }
            this._timer.Stop();
            this._timer.Start();
        }

        private void OnTimerTrigger(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_timerObj)
            {
                if (this._callback != null)
                {
                    this._callback();
                }
                this._callbackWithParam?.Invoke(this._pendingParam);
                // Clearing the flag after the callbacks lets ordinary events through again.
                this._highLevelEvent = false;
            }
        }
        private readonly object _timerObj = new object();
        private readonly static EventMerge _instance = new EventMerge();
    }
}
