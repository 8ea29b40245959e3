/*
 * Starts a program in the session of the user logged on at the active console. CreateProcess reads
 * that session's user token, duplicates it as a primary token, builds the user's environment block
 * from it and passes both to CreateProcessAsUser. The structs and enums mirror the native layouts
 * and values these imports expect. If the token query, the duplication or the process creation
 * fails, the method throws a Win32Exception with the native error code, and the handles opened
 * along the way are closed before it returns.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

public class InteropsHelper
{
    /// <summary>
    /// Zero denotes the local server in the Remote Desktop Services API.
    /// </summary>
    public static IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

    /// <summary>
    /// GENERIC_ALL, used as the access requested for the duplicated token.
    /// </summary>
    public const int GENERIC_ALL_ACCESS = 0x10000000;

    /// <summary>
    /// Sequential layout keeps the native field order, and cb must hold the struct size before the
    /// struct is passed on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STARTUPINFO
    {
        public Int32 cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public Int32 dwX;
        public Int32 dwY;
        public Int32 dwXSize;
        public Int32 dwYSize;
        public Int32 dwXCountChars;
        public Int32 dwYCountChars;
        public Int32 dwFillAttribute;
        public Int32 dwFlags;
        public Int16 wShowWindow;
        public Int16 cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public Int32 dwProcessID;
        public Int32 dwThreadID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public Int32 Length;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// A bool field marshals as a four-byte Win32 BOOL by default.
        /// </summary>
        public bool bInheritHandle;
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    public enum TOKEN_TYPE
    {
        /// <summary>
        /// The native values start at 1, so the first member is set explicitly. CreateProcessAsUser
        /// needs a primary token.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern Int32 WTSGetActiveConsoleSessionId();

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// With CharSet.Ansi the runtime binds the ANSI entry point and marshals the string arguments
    /// as ANSI.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern bool CreateProcessAsUser(IntPtr hToken, String lpApplicationName, String lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes,
        ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle, Int32 dwCreationFlags, IntPtr lpEnvrionment,
        String lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, ref PROCESS_INFORMATION lpProcessInformation);

    [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern bool DuplicateTokenEx(IntPtr hExistingToken, Int32 dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes,
        Int32 ImpersonationLevel, Int32 dwTokenType, ref IntPtr phNewToken);

    [DllImport("wtsapi32.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern bool WTSQueryUserToken(Int32 sessionId, out IntPtr Token);

    [DllImport("userenv.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

    [DllImport("userenv.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);


    /// <summary>
    /// Launches an external application
    /// </summary>
    /// <param name="app">Name of the external process</param>
    /// <param name="path">Location where the external applications resides</param>
    /// <param name="a_strParam">Parameters passed to the exeternal process</param>
    public static void CreateProcess(string app, string path, string a_strParam)
    {
        var procInfo = new PROCESS_INFORMATION();
        var secAttributes = new SECURITY_ATTRIBUTES();
        IntPtr hUserTokenDup = IntPtr.Zero;
        try
        {
            // This value is replaced by the token that WTSQueryUserToken writes out below.
            IntPtr hUserToken = WindowsIdentity.GetCurrent().Token;

            secAttributes.Length = Marshal.SizeOf(secAttributes);
            var info = new STARTUPINFO();
            info.cb = Marshal.SizeOf(info);
            // Get the token of the user logged on to the active console session
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out hUserToken))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            //Duplicate the active open/logged on user token
            bool duplicated = DuplicateTokenEx(hUserToken, InteropsHelper.GENERIC_ALL_ACCESS, ref secAttributes, (int)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, (int)TOKEN_TYPE.TokenPrimary, ref hUserTokenDup);
            // The error is read at once because the CloseHandle call that follows could overwrite
            // the thread's last error.
            int dupError = Marshal.GetLastWin32Error();
            // The queried token is closed whether or not duplication succeeded, and only the
            // duplicate is used afterwards.
            CloseHandle(hUserToken);
            if (!duplicated)
                throw new Win32Exception(dupError);

            IntPtr environment = IntPtr.Zero;
            // Passing false for bInherit keeps this process's own environment variables out of the
            // user's block.
            CreateEnvironmentBlock(out environment, hUserTokenDup, false);

            // The block from CreateEnvironmentBlock is Unicode, hence CREATE_UNICODE_ENVIRONMENT.
            // The same attributes serve the process and the thread, and no handles are inherited.
            bool created = CreateProcessAsUser(hUserTokenDup,    // client's access token
                app,
                " " + a_strParam,
                ref secAttributes,
                ref secAttributes,
                false,
                0x00000400,           // dwCreationFlags: CREATE_UNICODE_ENVIRONMENT
                environment,        // user's environment block
                path,    // path where your program resides.
                ref info,        // STARTUPINFO pointer
                ref procInfo);      // receives information about new process
            // The error is captured before DestroyEnvironmentBlock runs, so that call cannot
            // change the reported error.
            int createError = Marshal.GetLastWin32Error();
            if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
            if (!created)
                throw new Win32Exception(createError);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // The new process is not waited for: its handles are closed here and it keeps running
            // on its own.
            if (procInfo.hProcess != IntPtr.Zero) CloseHandle(procInfo.hProcess);
            if (procInfo.hThread != IntPtr.Zero) CloseHandle(procInfo.hThread);
            if (hUserTokenDup != IntPtr.Zero) CloseHandle(hUserTokenDup);
        }
    }
}
