/*
 * Keeps named stopwatches in one shared instance. Start creates a timer or restarts an existing
 * one, Stop freezes it, and GetElapsedMilliseconds reads it whether running or stopped. An empty
 * or unknown name is ignored, or gives -1 when reading.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace GenericMessagingAddin.Utilities
{
    public class TimeStatisticHelper
    {
        public static TimeStatisticHelper Instance { get; } = new TimeStatisticHelper();

        private Dictionary<string, Stopwatch> _timers = new Dictionary<string, Stopwatch>();
        private TimeStatisticHelper() { }

        public void Start(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (_timers.ContainsKey(name))
            {
                // Restart resets the elapsed time to zero, so time does not add up across Start
                // calls for the same name.
                _timers[name].Restart();
                return;
            }
            _timers[name] = new Stopwatch();
            _timers[name].Start();
        }

        public void Stop(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (_timers.ContainsKey(name))
            {
                _timers[name].Stop();
            }
        }

        public long GetElapsedMilliseconds(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            if(_timers.ContainsKey(name))
            {
                return _timers[name].ElapsedMilliseconds;
            }

            return -1;
        }
    }
}
