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
        AsElevatedUser = 2,
        // The names that the add-in's callers give the same three modes: the service's own
        // context (SYSTEM, the default), the logged-on user, and that user elevated.
        None = AsParentProcess,
        SystemOrAdmin = AsParentProcess,
        InitTypeStandard = AsParentProcess,
        User = AsDeElevatedUser,
        Local = AsDeElevatedUser,
        InitTypeIsASP = AsDeElevatedUser,
        Support = AsElevatedUser,
        InitTypeElevatedTrusted = AsElevatedUser
    }
}
