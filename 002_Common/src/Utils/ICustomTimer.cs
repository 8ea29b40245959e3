namespace Common.Utils
{
    /// <summary>
    /// An interface of timer
    /// </summary>
    public interface ICustomTimer
    {
        /// <summary>
        /// Let the current thread sleep for a period of specific milliseconds
        /// </summary>
        void Sleep(int milliseconds);
    }
}
