/*
 * Runs a background loop that ticks once per second and calls a callback with the tick count every
 * Interval milliseconds, rounded down to whole seconds. StartKeepLive launches the loop and
 * replaces any loop already running. StopKeepLive cancels the loop and blocks until it has ended.
 * Both methods work through the token source and task fields.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace GarneVel.VirtualExpertAddin.Utils
{
    class KeepLive
    {
        internal const int MIN_INTERVAL = 1000;

        /// <summary>
        /// int: times
        /// </summary>
        private Action<int> processCallback = null;

        /// <summary>
        /// Both fields stay null between StopKeepLive and the next StartKeepLive.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;
        Task keepLiveTask = null;

        private int interval = MIN_INTERVAL;
        /// <summary>
        /// The interval of delay, millisecond.
        /// </summary>
        public int Interval
        {
            get { return interval; }
            // Clamping keeps Interval/MIN_INTERVAL at 1 or more, so the modulo in the loop never
            // divides by zero; for example, a value of 500 becomes 1000.
            set { interval = value < MIN_INTERVAL ? MIN_INTERVAL : value; }
        }

        public KeepLive(Action<int> processCallback, int interval = MIN_INTERVAL)
        {
            this.processCallback = processCallback;
            this.Interval = interval;
        }

        public void StartKeepLive()
        {
            if (keepLiveTask != null)
            {
                // Stops the old loop and waits for it to end first, so one instance never runs two
                // loops.
                StopKeepLive();
            }

            cancellationTokenSource = new CancellationTokenSource();
            // The loop keeps its own token: StopKeepLive clears the field, and a task cancelled
            // before it starts would make Wait throw.
            CancellationToken token = cancellationTokenSource.Token;

            keepLiveTask = Task.Run(async () =>
            {
                int times = 0;
                while (!token.IsCancellationRequested)
                {
                    // Interval is read on every tick. Example: Interval 3500 gives 3500/1000 = 3,
                    // so the callback gets 0, 3, 6 and fires every 3 seconds; tick 0 fires at
                    // once.
                    if (times % (Interval/MIN_INTERVAL) == 0) 
                    {
                        // An exception from the callback ends the loop, and the Wait in
                        // StopKeepLive rethrows it wrapped in an AggregateException.
                        processCallback?.Invoke(times);
                    }
                    try
                    {
                        await Task.Delay(KeepLive.MIN_INTERVAL, token);
                        times++;
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            });
        }

        public void StopKeepLive()
        {
            if (cancellationTokenSource != null) 
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
            if (keepLiveTask != null)
            {
                keepLiveTask.Wait();
                keepLiveTask = null;
            }
        }

        
    }
}
