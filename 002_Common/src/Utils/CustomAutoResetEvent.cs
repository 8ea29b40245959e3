/*
 * Wraps an AutoResetEvent behind IAutoResetEvent, the type Ioc hands out.
 */
using System.Threading;

namespace Common.Utils
{
    public class CustomAutoResetEvent:IAutoResetEvent
    {
        private readonly AutoResetEvent _autoEvent;

        public CustomAutoResetEvent(bool initialState = false)
        {
            _autoEvent =new AutoResetEvent(initialState);
        }

        /// <summary>
        /// Returns false when the timeout elapses without a Set; each Set releases one waiter.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout)
        {
            return _autoEvent.WaitOne(millisecondsTimeout);
        }

        public bool Set()
        {
            return _autoEvent.Set();
        }
    }
}
