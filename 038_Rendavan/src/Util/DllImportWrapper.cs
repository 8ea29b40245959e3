using System;

namespace Rendavan.Util
{
    /// <summary>
    /// Native functions that the host process supplies (driver install through SetupAPI/DIFx,
    /// child processes in the user's session, the user's rights). Each is null until the host sets
    /// it; callers skip the step when it is null.
    /// </summary>
    public static class DllImportWrapper
    {
        public delegate int CreateChildProcessDelegate(string workingDirectory, string applicationName, string commandLine, bool hide, ref int errorCode);

        public static Func<string, bool> updateDriverByDiAPIFunc;

        public static Func<string, string, bool> updateDriverForPlugAndPlayDevicesFunc;

        public static Func<string, string, bool> updateDriverByCompatibleIDFunc;

        public static Func<bool> IsCurrentLoggedUserAdministratorFunc;

        public static Func<string, bool> KillProcessFunc;

        public static CreateChildProcessDelegate CreateChildProcessFunc;

        // Set by the host where it can impersonate the logged-on user.
        public static Action StartImpersonateLoggedOnUserFunc;

        public static Action StopImpersonateLoggedOnUserFunc;
    }
}
