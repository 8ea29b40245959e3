/*
 * Runs an install command or driver INF and returns an integer result code. ExecuteCommand first
 * resolves the directory and command path. It then either installs a driver through
 * DllImportWrapper delegates or the signed DiDriverInstall64 helper, or launches an executable.
 * Before a launch on a 64-bit OS it adjusts the Program Files environment variables to match the
 * target's PE machine type, which GetExeRequiredAddressWidth reads. Administrators get a direct
 * child process; for standard users the command goes through a file handshake that is polled until
 * a return-code flag appears or the timeout passes. int.MinValue means no result was obtained.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Evritra.VantageService.Utilities;
using System.Threading;
using Rendavan.Environment;
using Rendavan.Util;
using Microsoft.Win32;
using System.IO;
using Evritra.CertificateValidation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.ComponentModel;
using Common.telrevex_util;

namespace Rendavan.Engine
{
    public class UserProcessExecutor
    {
        private static string commandLine = null;

        private static string argumentsValue = null;

        private static string directoryPath = null;

        private static string installType = null;

        /// <summary>
        /// Longest wait, in milliseconds, for a standard user's helper to hand back a command's
        /// return code.
        /// </summary>
        private static long timeout = 60 * 60 * 1000L;

        private static bool hideWindow = false;

        private static bool bRunAsSystem = false;

        /// <summary>
        /// Overwritten from args by every INF-type ExecuteCommand call, together with infFilePath,
        /// so both hold the values of the most recent INF call.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        private static string hardwareId;

        [MarshalAs(UnmanagedType.LPStr)]
        private static string infFilePath;

        #region Install Type enumeration
        /// <summary>
        /// Compared by name with the type string ExecuteCommand receives, which the installer
        /// classes produce with ToString on their own enums, so the names must stay identical
        /// there; only INF and INF_BY_COMPATIBLE_ID change the flow.
        /// </summary>
        private enum InstallType
        {
            COMMAND,
            SHELL,
            INF,
            INF_BY_COMPATIBLE_ID,
            Offer
        };
        #endregion

        #region DLL Imports and constants

        private const string ARGUMENTS = "/arguments";

        private const string DIR = "/directory";

        private const string INSTALL_TYPE = "/type";

        private const string TIMEOUT = "/timeout";

        private const string HIDE_WINDOW = "/hide";

        /// <summary>
        /// Win32 SetEnvironmentVariable, loaded only from System32; it changes this process's
        /// environment and reports failure through the last Win32 error, which
        /// SetEnvironmentVariable below reads.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetEnvironmentVariable", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetEnvironmentVariableNative(string lpName, string lpValue);
        #endregion

        #region "For topmostable"
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_SHOWWINDOW = 0x0040;
        #endregion

        #region driver install with extra process
        /// <summary>
        /// Computed once at type initialization from the folder of the executing assembly, so the
        /// helper is expected under resources\DiDriverInstall64 beside that assembly.
        /// </summary>
        static string DiDriverInstall64 = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"resources\DiDriverInstall64\DiDriverInstall64.exe");
        #endregion

        #region Execution
        /// <summary>
        /// Returns int.MinValue when nothing could be launched or read, including any exception,
        /// which the final catch swallows; INF paths return 1 on success and 0 or -1 otherwise, and
        /// command paths return whatever CreateChildProcessFunc gives or the number read from the
        /// helper's RC file.
        /// </summary>
        public static int ExecuteCommand(string dir, string cmd, string args, string _installType, bool hide)
        {
            int iRet = int.MinValue;
            string installationPath = "";
            // Quotes are stripped so a quoted directory still passes the existence check; a
            // directory that does not exist leaves installationPath empty.
            dir = dir.Replace("\"", "");

            try
            {

                if(DirectoryExists(dir))
                {
                    installationPath = dir;
                }

                // A null or empty type defaults to COMMAND, which, like SHELL and Offer, takes the
                // executable path further down.
                if(_installType == null || _installType == "")
                {
                    _installType = "COMMAND";
                }

                if(_installType == InstallType.INF.ToString() || _installType == InstallType.INF_BY_COMPATIBLE_ID.ToString())
                {
                    // For both INF types cmd is the INF file and args is the hardware or
                    // compatible ID.
                    infFilePath = cmd;

                    // With a missing directory installationPath is empty, SetCurrentDirectory
                    // throws, and the outer catch yields int.MinValue.
                    Directory.SetCurrentDirectory(installationPath);
                    hardwareId = args;
                    // On Windows 10 and later both INF types install the same way and the hardware
                    // ID is not passed on.
                    if(Tools.GetOSVersionMajor() >= 10)
                    {
                        if(System.Environment.Is64BitOperatingSystem)
                        {
                            try
                            {
                                // Returns the helper's 1 or -1; if starting it throws, the
                                // exception is dropped and the method falls through to return 0.
                                return ExecuteDiDriverInstall64(DiDriverInstall64, infFilePath);
                            }
                            catch(Exception e) { }

                        }
                        else
                        {
                            // Each driver delegate is checked for null first; a missing delegate
                            // or a false result ends in return 0.
                            if(DllImportWrapper.updateDriverByDiAPIFunc != null && DllImportWrapper.updateDriverByDiAPIFunc(infFilePath))
                            {
                                return 1;
                            }
                        }

                    }
                    else if(_installType == InstallType.INF.ToString())
                    {
                        if(DllImportWrapper.updateDriverForPlugAndPlayDevicesFunc != null && DllImportWrapper.updateDriverForPlugAndPlayDevicesFunc(hardwareId, infFilePath))
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        if(DllImportWrapper.updateDriverByCompatibleIDFunc != null && DllImportWrapper.updateDriverByCompatibleIDFunc(hardwareId, infFilePath))
                        {
                            return 1;
                        }
                    }
                    return 0;
                }
                string newPath = string.Empty;
                string file = string.Empty;
                string commandLine = string.Empty;

                // The executable is looked for in three tries: cmd under the directory, cmd on its
                // own, then only cmd's file name under the directory. Example with dir C:\pkg and
                // cmd bin\setup.exe: C:\pkg\bin\setup.exe, then bin\setup.exe relative to the
                // current directory, then C:\pkg\setup.exe. If no try matches, newPath stays empty
                // and cmd is unchanged.
                if(File.Exists(installationPath + "\\" + cmd))
                {
                    newPath = installationPath;
                }
                else if(File.Exists(cmd))
                {
                    installationPath = cmd.Substring(0, cmd.LastIndexOf("\\"));
                    // Keeps only the part after the last backslash.
                    cmd = cmd.Substring(cmd.LastIndexOf("\\") + 1, cmd.Length - 1 - cmd.LastIndexOf("\\"));
                    newPath = installationPath;
                }
                else if(File.Exists(installationPath + "\\" + cmd.Substring(cmd.LastIndexOf("\\") + 1, cmd.Length - 1 - cmd.LastIndexOf("\\"))))
                {
                    newPath = installationPath;
                    cmd = cmd.Substring(cmd.LastIndexOf("\\") + 1, cmd.Length - 1 - cmd.LastIndexOf("\\"));
                }

                // commandLine stays empty when args is null or empty, so the launched line is just
                // the quoted file followed by a space.
                if(args == null || args == "")
                {
                    file = cmd;
                }
                else
				{
                    file = cmd;
                    commandLine = args;
                }


                // Only on 64-bit Windows are the Program Files variables adjusted for the target's
                // bitness; a non-.exe or unreadable target leaves them untouched.
                if(System.Environment.Is64BitOperatingSystem)
                {
                    AddEnvironmentVariables(Path.Combine(installationPath, cmd));
                }
                // Path.Combine with an empty newPath returns file unchanged, so an unresolved
                // command is launched by name alone.
                file = Path.Combine(newPath, file);

                // A missing admin-check delegate is treated like a standard user and sends the
                // command through the file handshake.
                if(DllImportWrapper.IsCurrentLoggedUserAdministratorFunc != null && DllImportWrapper.IsCurrentLoggedUserAdministratorFunc())
                {
                    LogUtil.Logger.Info("UserProcessInstaller - Current user is administrator user, start to execute command");
                    int errorCode = int.MinValue;
                    if (DllImportWrapper.CreateChildProcessFunc != null)
                    {
                        // The file path is quoted so spaces in it survive, and newPath is passed
                        // as the working directory; if the delegate is missing, iRet stays
                        // int.MinValue.
                        iRet = DllImportWrapper.CreateChildProcessFunc(newPath, null, "\"" + file + "\"" + " " + commandLine, hide, ref errorCode);
                    }
                    //Log error code
                    if (errorCode != int.MinValue)
                        LogUtil.Logger.Info("UserProcessInstaller CreateChildProcess errorcode " + errorCode);
                }
                else
                {
					LogUtil.Logger.Info("UserProcessInstaller - Current user is standard user, start to execute command with rundll32");
                    bool commandWritten = false;
                    // [1] Write command line to the file for rundll32 to read
                    using(TextWriter InWriter = new StreamWriter(Rendavan.Environment.EnvironmentManager.InstallcommandFilePath, false))
                    {
                        // The command file is opened with append set to false, so a previous
                        // command is overwritten; the flag file is created only after this write.
                        InWriter.WriteLine("\"" + file + "\"" + " " + commandLine);
                        commandWritten = true;
                        InWriter.Close();
                    }

                    // [2] Create command flag file to let rundll32 install command.
                    using(FileStream stream = File.Create(Rendavan.Environment.EnvironmentManager.CommandFlagFilePath))
                    {
                        stream.Close();
                    }

                    // [3] Polling the RC flag file to install command by rundll32.
                    if(commandWritten)
                    {
                        // The RC flag is polled every 500 ms and waited only grows while the flag
                        // is absent, so the one-hour default timeout of 3,600,000 ms allows up to
                        // 7200 polls.
                        bool isWaiting = true;
                        long waited = 0;
                        // If the RC flag does not appear within timeout, the command is withdrawn
                        // and iRet stays int.MinValue.
                        while(isWaiting && waited < timeout)
                        {
                            if(File.Exists(Rendavan.Environment.EnvironmentManager.RcFlagFilePath))
                            {
                                // The flag alone ends the wait; the RC file is optional, and when
                                // it is absent iRet stays int.MinValue.
                                Thread.Sleep(500);
                                isWaiting = false;
                                // [4] Read install RC file. 
                                if(File.Exists(Rendavan.Environment.EnvironmentManager.InstallRCFilePath))
                                {
                                    using(TextReader InReader = new StreamReader(Rendavan.Environment.EnvironmentManager.InstallRCFilePath))
                                    {
                                                    // Only the first line is read; a non-numeric line
                                                    // makes Convert.ToInt32 throw, the outer catch
                                                    // returns int.MinValue, and the RC and flag files
                                                    // are then not deleted.
                                                    iRet = Convert.ToInt32(InReader.ReadLine());
                                        LogUtil.Logger.Info("UserProcessInstaller - After install with rundll32 - output is: " + iRet);
                                        InReader.Close();
                                    }
                                    File.Delete(Rendavan.Environment.EnvironmentManager.InstallRCFilePath);
                                }
                                // [5] Delete RC Flag file.
                                File.Delete(Rendavan.Environment.EnvironmentManager.RcFlagFilePath);
                                break;
                            }
                            else
                            {
                                // RC flag file not there yet. Waiting for it.
                                Thread.Sleep(500);
                                waited += 500;
                            }
                        }
                        // On timeout only the command flag file is deleted; the command file stays
                        // where it was written.
                        if(isWaiting)
                            File.Delete(Rendavan.Environment.EnvironmentManager.CommandFlagFilePath);
                    }
                }
            }
            catch(Exception e) { }

            return iRet;
        }



        /// <summary>
        /// Starts the helper only when its signature validates and blocks until it exits; exit code
        /// 0 maps to 1, any other exit code or a failed validation to -1, and exceptions from
        /// Process.Start reach the caller.
        /// </summary>
        public static int ExecuteDiDriverInstall64(String exePath, string arguments)
        {
            int retCode = -1;
            if(ValidateEvritraSignature(exePath))
            {
                ProcessStartInfo psi = new ProcessStartInfo(exePath, arguments);
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi);
                p.WaitForExit();
                retCode = p.ExitCode == 0 ? 1 : -1;
            }
            return retCode;
        }

        /// <summary>
        /// True only when the file exists and the trust status from FileValidator has the numeric
        /// value 0; any other status gives false.
        /// </summary>
        public static bool ValidateEvritraSignature(String file)
        {
            bool bValid = false;
            if(File.Exists(file))
            {
                Evritra.CertificateValidation.TrustStatus status = Evritra.CertificateValidation.FileValidator.GetTrustStatus(file);

                if((int)status == 0)
                {
                    bValid = true;
                }
            }
            return bValid;
        }

        /// <summary>
        /// A width of 0, returned for non-.exe files, unknown machine types or read errors, changes
        /// no variables.
        /// </summary>
        private static void AddEnvironmentVariables(string fileName)
        {
            int addressWidth = GetExeRequiredAddressWidth(fileName);
            switch(addressWidth)
            {
                case 32:
                    Add32bitEVs();
                    break;
                case 64:
                    Add64bitEVs();
                    break;
            }
        }

        /// <summary>
        /// Adds environment variables for 32bit version of .exe file. 
        /// </summary>
        private static void Add32bitEVs() 
        {
            // Only fills gaps: each derived variable is set only if it is absent. Example:
            // CommonProgramFiles C:\Program Files (x86)\Common Files gives CommonProgramW6432
            // C:\Program Files\Common Files.
            if(!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("CommonProgramFiles")))
            {
                if(System.Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") == null)
                    SetEnvironmentVariable("CommonProgramFiles(x86)", System.Environment.GetEnvironmentVariable("CommonProgramFiles"));
                if(System.Environment.GetEnvironmentVariable("CommonProgramW6432") == null)
                    SetEnvironmentVariable("CommonProgramW6432", System.Environment.GetEnvironmentVariable("CommonProgramFiles").Replace(" (x86)", ""));
            }
            if(!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ProgramFiles")))
            {
                if(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") == null)
                    SetEnvironmentVariable("ProgramFiles(x86)", System.Environment.GetEnvironmentVariable("ProgramFiles"));
                if(System.Environment.GetEnvironmentVariable("ProgramW6432") == null)
                    SetEnvironmentVariable("ProgramW6432", System.Environment.GetEnvironmentVariable("ProgramFiles").Replace(" (x86)", ""));
            }
        }

        /// <summary>
        /// Adds environment variables for 64bit version of .exe file. 
        /// </summary>
        private static void Add64bitEVs()
        {
            // The (x86) variable is copied before CommonProgramFiles is overwritten, so it keeps
            // the original value; the base variable is then rewritten without " (x86)" whenever it
            // is non-empty.
            if(!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("CommonProgramFiles")))
            {
                if(System.Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") == null)
                    SetEnvironmentVariable("CommonProgramFiles(x86)", System.Environment.GetEnvironmentVariable("CommonProgramFiles"));
                SetEnvironmentVariable("CommonProgramFiles", System.Environment.GetEnvironmentVariable("CommonProgramFiles").Replace(" (x86)", ""));
            }
            if(!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ProgramFiles")))
            {
                if(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") == null)
                    SetEnvironmentVariable("ProgramFiles(x86)", System.Environment.GetEnvironmentVariable("ProgramFiles"));
                // Example: ProgramFiles C:\Program Files (x86) fills a missing ProgramFiles(x86)
                // with that value, and ProgramFiles becomes C:\Program Files.
                SetEnvironmentVariable("ProgramFiles", System.Environment.GetEnvironmentVariable("ProgramFiles").Replace(" (x86)", ""));
            }
        }

        /// <summary>
        /// Same test as string.IsNullOrEmpty.
        /// </summary>
        public static bool IsNullOrEmpty(string value)
        {
            return (((value == null) || (value.Length == 0)));
        }

        /// <summary>
        /// Validates the name, demands unrestricted EnvironmentPermission, then calls the Win32
        /// function; an empty value or one starting with a NUL character becomes null, which the
        /// Win32 call treats as removing the variable.
        /// </summary>
        public static void SetEnvironmentVariable(string variable, string value)
        {
            int LastError;
            CheckEnvironmentVariableName(variable);
            new EnvironmentPermission(PermissionState.Unrestricted).Demand();
            if(IsNullOrEmpty(value) || (value[0] == '\0'))
            {
                value = null;
            }
            else if(value.Length >= 0x7fff)
            {
                // Values of 32767 (0x7fff) characters or more are rejected before the native call.
                throw new ArgumentException("Argument_LongEnvVarValue");
            }
            if(!SetEnvironmentVariableNative(variable, value))
            {
                LastError = Marshal.GetLastWin32Error();
                // Error 0xcb is ignored and the method returns as if it had succeeded; 0xce is
                // reported as a long value; any other code becomes an ArgumentException carrying
                // the Win32 message.
                switch(LastError)
                {
                    case 0xcb:
                        return;

                    case 0xce:
                        throw new ArgumentException("Argument_LongEnvVarValue");
                }
                throw new ArgumentException(new Win32Exception(LastError).Message);
            }
        }


        /// <summary>
        /// Throws for a name that is null, empty, starts with NUL, has 32767 or more characters or
        /// contains '=', so the native call only sees names that pass these checks.
        /// </summary>
        private static void CheckEnvironmentVariableName(string variable)
        {
            if(variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            if(variable.Length == 0)
            {
                throw new ArgumentException("Argument_StringZeroLength", "variable");
            }
            if(variable[0] == '\0')
            {
                throw new ArgumentException("Argument_StringFirstCharIsZero", "variable");
            }
            if(variable.Length >= 0x7fff)
            {
                throw new ArgumentException("Argument_LongEnvVarValue");
            }
            if(variable.IndexOf('=') != -1)
            {
                throw new ArgumentException("Argument_IllegalEnvVarName");

            }
        }

        /// <summary>
        /// Gets required exe.address width.
        /// </summary>
        private static int GetExeRequiredAddressWidth(string fileName)
        {
            // A name without extension is tried with .exe appended; any extension other than .exe
            // returns 0 without opening the file.
            if(Path.GetExtension(fileName) == String.Empty)
                fileName = fileName + ".exe";
            else if(Path.GetExtension(fileName).ToLower() != ".exe")
                return 0;
            try
            {
                // A missing or locked file makes the open throw, and the catch returns 0.
                using(FileStream frm = new FileStream(fileName, FileMode.Open))
                {
                    byte[] Base = new byte[64];
                    frm.Read(Base, 0, 64);
                    // Offset 60 of the 64-byte DOS header holds the PE header offset; adding 4
                    // skips the PE signature and 2 covers the machine field, so the machine type
                    // is the last two bytes read. Example: header offset 128 gives LfaNew 134 and
                    // the machine field at bytes 132 and 133.
                    int LfaNew = BitConverter.ToInt32(Base, 60) + 4 + 2;
                    Base = new byte[LfaNew];
                    frm.Seek(0, SeekOrigin.Begin);
                    frm.Read(Base, 0, LfaNew);
                    switch(BitConverter.ToUInt16(Base, LfaNew - 2))
                    {
                        case 0x014c:          // x86
                            return 32;
                        case 512:            //Itanium Start
                            return 64;
                        case 0x8664:          // x64
                            return 64;
                        default:              // else...
                            return 0;
                    }
                }
            }
            catch(Exception e) { }
            return 0;
        }
        #endregion

        #region Validate Directory
        /// <summary>
        /// Backs the existence check in ExecuteCommand; a path that names a file rather than a
        /// directory returns false.
        /// </summary>
        private static bool DirectoryExists(string dir)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            return dirInfo.Exists;
        }
        #endregion
    }
}
