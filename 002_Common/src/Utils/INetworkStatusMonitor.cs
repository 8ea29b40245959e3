namespace Common.Utils
{
    /// <summary>
    /// An interface of network status monitor
    /// </summary>
    public interface INetworkStatusMonitor
    {
        /// <summary>
        /// Check network connectivity
        /// </summary>
        bool NetworkAvailable { get; }
    }
}
