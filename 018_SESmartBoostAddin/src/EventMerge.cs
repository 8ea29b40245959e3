/*
 * Coalesces bursts of app-list events into one delivery. Each AddEvent stores the latest string
 * and restarts a one-shot 300 ms timer. When the timer elapses, the callback set by
 * RegisteryCallback receives only the most recent string, read and invoked under the lock used to
 * register it.
 */
using System;
using System.Timers;

namespace SESmartBoostAddin
{
    /// <summary>
    /// Event merge
    /// </summary>
    class EventMerge
    {
        private EventMerge()
        {
            // This shouldn't be needed, but just leaving it as an example.
            GC.KeepAlive(_instance);
            GC.KeepAlive(_timerObj);
            GC.KeepAlive(_timer);
            GC.KeepAlive(_callback);

            _timer.Elapsed += new ElapsedEventHandler(OnTimerTrigger);
            _timer.Interval = 300; //0.3 seconds
            // One-shot: the timer fires once per quiet period and then stays stopped until the
            // next AddEvent.
            _timer.AutoReset = false;
            _timer.Enabled = false;
        }

        private static readonly EventMerge _instance = new EventMerge();
        private Action<string> _callback;

        /// <summary>
        /// Get event merge instance
        /// </summary>
        /// <returns>instance</returns>
        public static EventMerge GetInstance()
        {
            return _instance;
        }

        readonly object _timerObj = new object();
        readonly Timer _timer = new Timer();
        string _strData;

        /// <summary>
        /// RegisteryCallback.
        /// </summary>
        /// <param name="callback">callback delegate</param>
        public void RegisteryCallback(Action<string> callback)
        {
            lock (_timerObj)
            {
                this._callback = callback;
            }
        }

        /// <summary>
        /// AddEvent
        /// </summary>
        /// <param name="strData">strData</param>
        public void AddEvent(string strData)
        {
            this._strData = strData;

            _timer.Stop();
            // Stop followed by Start restarts the countdown, so events 100 ms apart keep
            // postponing delivery until 300 ms pass with no new event.
            _timer.Start();

        }

        private void OnTimerTrigger(object sender, ElapsedEventArgs e)
        {
            lock (_timerObj)
            {
                var cb = _callback;
                if (cb == null)
                {
                    // Events whose timer elapses before any callback is registered are dropped.
                    return;
                }
                cb(this._strData);
            }
        }
    }
}
