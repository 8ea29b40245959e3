namespace Common.Utils
{
    /// <summary>
    /// An interface of event which will be set to free state automatically after satisfying single WaitOne method
    /// </summary>
    public interface IAutoResetEvent
    {
        /// <summary>
        /// Blocks the current thread until the current Threading.EventWaitHandle receives a signal
        /// </summary>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait, or System.Threading.Timeout.Infinite(-1) to wait indefinitely.</param>
        bool WaitOne(int millisecondsTimeout);

        /// <summary>
        /// Sets the state of the event to signaled, allowing one or more waiting threads to proceed.
        /// </summary>
        bool Set();
    }
}
