/*
 * Applies a value type through limitFunction on a single background task, one value at a time. At
 * most two values are queued: index 0 is the value being applied, and it is removed only after
 * limitFunction returns; index 1 is the latest pending request. Newer requests replace the pending
 * one. All list and flag access goes through _lock. Current follows the value picked up for
 * applying, starting from currentFunction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace BrivoRix.Common
{
    public class LimitationQueue<T> where T : struct
    {
        /// <summary>
        /// Set from currentFunction at construction and in Reset, and set to the queue head when
        /// the worker picks it up, so it reflects the value being applied rather than one confirmed
        /// as done.
        /// </summary>
        public T Current { get; private set; }

        private readonly Action<T> _limitFunction;
        private readonly Func<T> _currentFunction;
        private Task _task;
        private bool _isRunning;
        private readonly object _lock = new object();
        private readonly IList<T> _parameters = new List<T>();

        public LimitationQueue(Func<T> currentFunction, Action<T> limitFunction)
        {
            _currentFunction = currentFunction;
            _limitFunction = limitFunction;
            Current = _currentFunction.Invoke();
        }

        /// <summary>
        /// Re-reads the real value; returns true only when it differs from Current and so replaced
        /// it.
        /// </summary>
        public bool Reset()
        {
            lock (_lock)
            {
                var current = _currentFunction.Invoke();
                if (current.Equals(Current))
                {
                    return false;
                }

                Current = current;
                return true;
            }
        }

        /// <summary>
        /// Cases: an empty queue adds param unless it equals Current; one item adds param unless it
        /// equals the item in progress. With two items, the pending one is replaced. Example:
        /// Current=1, Enqueue(2) gives [2]; Enqueue(3) gives [2,3]; Enqueue(4) gives [2,4];
        /// Enqueue(4) again leaves it unchanged and returns false; Enqueue(2) drops the pending
        /// item, gives [2] and returns true.
        /// </summary>
        public bool Enqueue(T param, bool isSync = true)
        {
            var result = false;
            lock (_lock)
            {
                if (_parameters.Count == 0 && !Current.Equals(param) || _parameters.Count == 1 && !_parameters[0].Equals(param))
                {
                    _parameters.Add(param);
                    result = true;
                }
                else if (_parameters.Count == 2)
                {
                    if (!_parameters[1].Equals(param))
                    {
                        result = true;
                        _parameters.Remove(_parameters[1]);
                        if (!_parameters[0].Equals(param))
                        {
                            _parameters.Add(param);
                        }
                    }
                }

                ExecuteTask();
            }

            // Waits for the whole worker task, which includes every queued value, not only param;
            // an exception from the task surfaces here.
            if (isSync)
            {
                _task?.Wait();
            }

            return result;
        }

        public void Wait()
        {
            _task?.Wait();
        }

        private void ExecuteTask()
        {
            // Only one worker runs at a time; a new task starts once the previous one has
            // found the queue empty.
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            _task = new Task(() =>
            {
                // A failure does not stop later values. Only the last exception is kept and
                // rethrown once the queue is empty.
                ExceptionDispatchInfo error = null;
                while (true)
                {
                    var item = GetCurrentParam(out bool hasValue);
                    if (!hasValue)
                    {
                        break;
                    }

                    try
                    {
                        _limitFunction.Invoke(item);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    // Removing the item only after it has been applied keeps it at index 0, where
                    // Enqueue compares new requests against the value in progress.
                    RemoveFirstParam();
                }

                error?.Throw();
            });
            _task.Start();
        }

        private void RemoveFirstParam()
        {
            lock (_lock)
            {
                if (_parameters.Count > 0)
                {
                    _parameters.Remove(_parameters[0]);
                }
            }
        }

        private T GetCurrentParam(out bool hasValue)
        {
            lock (_lock)
            {
                hasValue = _parameters.Count > 0;
                if (!hasValue)
                {
                    // Cleared under the same lock as the emptiness check. Enqueue therefore either
                    // adds before this point and the item is processed, or sees the worker stopped
                    // and starts a new one.
                    _isRunning = false;
                    return default;
                }

                Current = _parameters[0];
                return _parameters[0];
            }
        }
    }
}
