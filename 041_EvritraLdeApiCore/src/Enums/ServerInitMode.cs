namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents server initilization enums
    /// </summary>
    public enum ServerInitMode
    {
        /// <summary>
        /// Invocation as parent process
        /// </summary>
        AsParentProcess = 0,
        /// <summary>
        /// Invocation as child process on de-elevated context 
        /// </summary>
        AsDeElevatedUser = 1,
        /// <summary>
        /// Invocation as child process on elevated context
        /// </summary>
        AsElevatedUser = 2
    }
}
