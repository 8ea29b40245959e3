/*
 * Routes install, shell and driver INF requests to UserProcessExecutor.ExecuteCommand and returns
 * its code. Each public method picks an installation type and goes through the six-argument
 * CommonExecutor, which checks the directory, logs the request and applies the forced-restart
 * rewrite before the call. Unlike UserProcessInstaller it has no ExecuteCommand overload taking
 * only directory, command, arguments and a reboot type. Empty directories and exceptions give
 * int.MinValue after a log entry.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Evritra.VantageService.Utilities;
using Rendavan.Environment;
using Rendavan.Util;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Engine
{
	/// <summary>
    ///	Description: This class executes a windows command, it is used to run install commands. 
	///	The commands that pass through this class are handed over to the Executor.
	///
	/// </summary>
	public class WindowsServiceInstaller
	{
        #region public methods
		/// <summary>
		/// Private constructor; every member is static, so no instance is created from outside.
		/// </summary>
		private WindowsServiceInstaller() {}

		const string windowsService = "RendavanCommandLauncher.exe";
		const string ACTION_PARAM     = " /execute ";
		const string DIRECTORY_PARAM  = " /directory ";
		const string INSTALL_TYPE_PARAM = " /type ";
		const string ARGS_PARAM       = " /arguments ";
        const string HIDE_WINDOW = " /hide";

		private static string rendavanDirectory = EnvironmentManager.InstallDirectory;
        
		// The installation type, for customized handling of install commands
		private enum InstallationType { 
			/// <summary>
			/// The names are sent to UserProcessExecutor as strings and must match its InstallType
			/// names; there only the two INF values change the flow.
			/// </summary>
			COMMAND, 
			SHELL, 
			INF, 
			INF_BY_COMPATIBLE_ID,
            Offer
		};

		/// <summary>
		/// Only this four-argument overload is synchronized, locking on the type; the five- and
		/// six-argument overloads take no lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static int CommonExecutor(string directory, string command, string arguments, InstallationType type) {
            return CommonExecutor(directory, command, arguments, type, false, RebootType.NOTSET); 
		}
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow)
        {
            return CommonExecutor(directory, command, arguments, type, hideWindow, RebootType.NOTSET);
        }
		/// <summary>
		/// Returns int.MinValue without calling the executor when directory is null or empty, and
		/// also when an exception is caught and logged.
		/// </summary>
		private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow, RebootType reboot) {
			int code=int.MinValue;
			try{
            
				if(directory==null || directory == "") {
					LogUtil.Logger.Warn("The directory cannot be empty");
					return code;
				}
                    
				if(arguments!= null) {
					LogUtil.Logger.Info("I received this info:" 
						+"\nDirectory: " + directory
						+"\nCommand: " + command
						+"\nArguments: " + arguments 
						+"\nInstall type: " + type.ToString());
				}
                
                // For MSU and MSI packages under a forced restart, the package's own restart is
                // turned into norestart and the reboot is flagged through ExitWindows.BNeedReboot
                // instead; the "forcerestart" match is case-insensitive.
                if (reboot == RebootType.FORCERESTART)
                {
                    // .MSU or .MSI anywhere in the upper-cased command triggers the rewrite, for
                    // example update.msu or Setup.Msi.
                    if (command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1)
                    {
                        // Example: /quiet /forcerestart becomes /quiet /norestart; /quiet becomes
                        // /quiet /norestart with a trailing space; null arguments become just the
                        // appended switch.
                        if (arguments != null && arguments.IndexOf("forcerestart", StringComparison.OrdinalIgnoreCase) > -1)
                            arguments = Regex.Replace(arguments, "forcerestart", "norestart", RegexOptions.IgnoreCase);
                        else
                            arguments += " /norestart ";
                        ExitWindows.BNeedReboot = true;
                    }
                }

				// The type crosses over as its name, for example Offer or SHELL.
				code = UserProcessExecutor.ExecuteCommand(directory, command, arguments, type.ToString(), hideWindow);
			}
			catch(Exception e){
				LogUtil.Logger.Error("Error executing command: " + command +", e:"+ e.Message);
				return code;
			}
			return code;
		}

        /// <summary>
        /// OFFER severity selects the Offer type, which the executor runs exactly like COMMAND.
        /// </summary>
        public static int ExecuteCommand(SeverityType severitytype, string directory, string command, string arguments)
        {
            if (SeverityType.OFFER == severitytype)
                return CommonExecutor(directory, command, arguments, InstallationType.Offer);
            else
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
        }
        public static int ExecuteCommand(SeverityType severitytype, string directory, string command, string arguments, RebootType reboot)
        {
            if (SeverityType.OFFER == severitytype)
                return CommonExecutor(directory, command, arguments, InstallationType.Offer, false, reboot);
            else
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
        }
		public static int ExecuteCommand(string directory, string command, string arguments){
			return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
		}
		/// <summary>
		/// The hide flag reaches only the administrator launch in the executor, not the
		/// standard-user file handshake.
		/// </summary>
		public static int ExecuteHideCommand(string directory, string command, string arguments){
			return CommonExecutor(directory, command, arguments, InstallationType.COMMAND,true);
		}
		/// <summary>
		/// SHELL runs like COMMAND in the executor; this catch only logs, since CommonExecutor
		/// already catches its own exceptions.
		/// </summary>
		public static int ExecuteShell(string directory, string command, string arguments){
			int code = int.MinValue;
			try{
				code = CommonExecutor(directory, command, arguments, InstallationType.SHELL);
			}
			catch(Exception e){
				LogUtil.Logger.Warn("Error extracting the executable file name, e:" + e.Message);
			}
			return code;
		}
		/// <summary>
		/// The hardware ID is passed in the arguments slot and becomes the executor's args.
		/// </summary>
		public static int ExecuteInf(string directory, string infFile, string hardwareId) {
			return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF);	
		}
        public static int ExecuteInfByCompatibleID(string directory, string infFile, string hardwareId)
        {
			return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF_BY_COMPATIBLE_ID);	
		}

		/// <summary>
		/// Entry point that runs a SHELL call for \calc.exe with the current directory.
		/// </summary>
		public static void  Main()
		{
			ExecuteShell(".", "\\calc.exe", "");
		}
        #endregion
	}
}
