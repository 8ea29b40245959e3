/*
 * Runs a command-line package install and turns the installer's exit code into a success flag.
 * InstallUpdate first rewrites msiexec-style commands. It then checks the trust status of the
 * first program that will run: the installer, or the extractor when the package has an extract
 * command. Next it extracts files unless the repository is PRELOAD, and executes the install
 * through WindowsServiceInstaller. The exit code is stored in the output field and in iReturnCode,
 * then judged against the package's cancel codes, expected codes or failure masks, with a separate
 * rule for dpinst packages. The inherited cmd and args fields are filled here by GetCmdArgs before
 * the run.
 */
using System;
using Microsoft.Win32;
using System.IO;

using Evritra.VantageService.Utilities;
using Evritra.CertificateValidation;

using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.Util;
using static Rendavan.Util.MetricEventFactory;

using Telrevex.Util;
using ReturnCodeType = Telrevex.XmlPackageProcessor.ReturnCodeType;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for CmdInstaller.
	/// </summary>
	public class CmdInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Exit code of the last install run by this instance; the return-code checks after the try
		/// block compare against it.
		/// </summary>
		int output = int.MinValue;

		public CmdInstaller(Update update)
			: base(update)
		{
		}

		/// <summary>
		/// Returns true only when the exit code passes the package's return-code rule. A failed
		/// trust check returns false with iReturnCode set to 1000. An exception during preparation
		/// or the run returns false with iReturnCode left as it was on entry. Progress ends at 99
		/// on every path because of the finally block.
		/// </summary>
		public override bool InstallUpdate(ref int iReturnCode)
		{
			InstallCommands downloadInstallCommands = null;
			bool checkInstallResult = false;
			int index = 0;
			long[] tempOutput = new long[0];
			// indicate whether output code is expected or not
			bool outputExpectCode = false;
			try
			{
				downloadInstallCommands = update.GetInstallCommands;
                // Rewrites a bare or full msiexec call, or a .msi under the package path, into an
                // explicit msiexec path under the Windows folder; the result is what GetCmdArgs
                // later splits into cmd and args.
                string msiOrMsuCmd = CheckIsMsiOrMsu(downloadInstallCommands.InstallCommand);
                if (!string.IsNullOrEmpty(msiOrMsuCmd))
                {
                    EnvironmentManager.Instance.InstallerName = msiOrMsuCmd;
                }

                // Without an extract command the installer itself must be trusted; with one, the
                // extractor is checked instead, since it is the first program run.
                if (downloadInstallCommands.ExtractCommand == null || downloadInstallCommands.ExtractCommand.Length == 0)
				{
                    GetCmdArgs(PathExpander.getExpandedPath(msiOrMsuCmd, true), ref cmd, ref args);
					TrustStatus trustStatus = FileValidator.GetTrustStatus(cmd);
					if (trustStatus != TrustStatus.Trusted)
					{
						// Each failing update id is added once to the shared
						// UpdatesSignatureFailed list, and 1000 is the return code reported for
						// any trust failure.
						if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
						{
							EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						}
						iReturnCode = 1000;
						// A missing file is only logged; other non-trusted statuses also send an
						// exception metric.
						if (trustStatus == TrustStatus.FileNotFound)
						{
							LogUtil.Logger.Error("Package Signature Verification Failed because file is not found, ID:" + update.Id);
						}
						else
						{
							LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
							NewMetricCollection.Exception(new ExceptionEventTaskParams()
							{
								ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id
							}, "");
						}
						outputExpectCode = false;
						return outputExpectCode;
					}
				}
				else
				{
					string command;
					// When the extract command names its target with /DIR instead of
					// %PACKAGEPATH%, the literal directory is swapped for the placeholder in the
					// extract command and in the first install and manual-install command lines.
					// Example: "x.exe /DIR=C:\pkg /Q" drops the 5 characters "/DIR=", cuts at the
					// next space to get "C:\pkg", and becomes "x.exe /DIR=%PACKAGEPATH% /Q".
					if (!update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%") && update.Package.ExtractCommand.Command.Contains("/DIR"))
					{
						command = update.Package.ExtractCommand.Command;
						command = command.Substring(command.IndexOf("/DIR") + 5);
						if (command.Contains(" "))
						{
							command = command.Substring(0, command.IndexOf(" "));
						}
						update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(command, "%PACKAGEPATH%");
                        if (msiOrMsuCmd != null)
                        {
                            update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(command, "%PACKAGEPATH%");
                        }
						if (update.Package.ManualInstall != null)
						{
							update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(command, "%PACKAGEPATH%");
						}
						// Read again so the rewritten command lines feed the msiexec rewrite and
						// GetCmdArgs.
						downloadInstallCommands = update.GetInstallCommands;
						msiOrMsuCmd = CheckIsMsiOrMsu(downloadInstallCommands.InstallCommand);
					}

                    if (msiOrMsuCmd != null)
                    {
                        GetCmdArgs(PathExpander.getExpandedPath(msiOrMsuCmd, true), ref cmd, ref args);
                    }
                    // The extractor is looked up relative to the update's local folder, e.g.
                    // "x.exe /DIR=..." checks LocalPath\x.exe; Path.Combine keeps an absolute
                    // extractor path as it is.
                    string exe = GetExtractorPath(downloadInstallCommands.ExtractCommand);
					TrustStatus trustStatus = FileValidator.GetTrustStatus(Path.Combine(update.LocalPath, exe));
					if (trustStatus != TrustStatus.Trusted)
					{
						if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
						{
							EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
						}
						iReturnCode = 1000;
						if (trustStatus == TrustStatus.FileNotFound)
						{
							LogUtil.Logger.Info("Package Signature Verification Failed because file is not found, ID:" + update.Id);
						}
						else
						{
							LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
							NewMetricCollection.Exception(new ExceptionEventTaskParams()
							{
								ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id
							}, "");
						}
						outputExpectCode = false;
						return outputExpectCode;
					}
				}
                 
				// PRELOAD packages are not extracted and run from ServerURL instead of LocalPath.
				if (update.RepositoryType != RepositoryTypes.PRELOAD)
				{
					ExtractFiles(downloadInstallCommands.ExtractCommand);
				}
				// Progress moves 25 in the constructor, 50 at extraction, 75 before the run and 99
				// in the finally block.
				progress = 75;

				if (!FileExist(cmd))
				{
					checkInstallResult = FILE_NOT_FOUND;
				}

				LogUtil.Logger.Info(String.Format("Update {0} is being install using Windows Service", update.Title));
                string installPath = update.LocalPath;
				if (update.RepositoryType == RepositoryTypes.PRELOAD)
				{
					installPath = update.ServerURL;
				}

                if (update.Package.Reboot != null)
                {
                     output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, installPath, cmd, args, update.Package.Reboot.Type);
                }
                else
                {
                     output = WindowsServiceInstaller.ExecuteCommand(update.Package.Severity.Type, installPath, cmd, args);
                }
             
				iReturnCode = output;
			}
			catch (Exception e)
			{
				LogUtil.Logger.Warn(String.Format("An error ocurred trying to install {0} update", update.Title));
				return false;
			}
			finally
			{
				progress = 99;
			}

			// Check if the RCcancel is not empty
			if (downloadInstallCommands != null && downloadInstallCommands.RCcancel != "")
			{
				tempOutput = StringUtilities.ExtractDataFromRCString(downloadInstallCommands.RCcancel);
								
				for (index = 0; index < tempOutput.Length; index++)
				{
					if (tempOutput[index] == output)
					{
						outputExpectCode = true;
						break;
					}
				}
			}

			// The branches are exclusive and tried in order: cancel match, expected-code list,
			// failure masks; when none applies the result stays as set above.
			if (downloadInstallCommands != null && outputExpectCode)
			{
				// Check the format of the RC cancel
				if (!StringUtilities.ValidateReturnCode(downloadInstallCommands.RCcancel))
				{
					checkInstallResult = false;
					LogUtil.Logger.Info(String.Format("Error format of return codes"));
				}
				else
				{
					// For dpinst packages any non-negative exit code counts as success, whatever
					// codes are listed.
					if (IsDpinstUpdate(update))
					{
						if (output >= 0)
						{
							checkInstallResult = true;
						}
						LogUtil.Logger.Info(String.Format("Is dpinst update, Installation return code: " + output.ToString() + ", check result is: " + checkInstallResult.ToString()));
					}
					else
					{
						// Otherwise a cancel match leaves the result false, e.g. RCcancel listing
						// 5 and exit code 5.
						for (index = 0; index < tempOutput.Length; index++)
						{
							if (tempOutput[index] == output)
							{
								checkInstallResult = false;
								break;
							}
						}
						LogUtil.Logger.Info(String.Format("Expected return cancel code: " + downloadInstallCommands.RCcancel + ", Installation return code: " + output.ToString()));
					}
				}
			}
			// Check if the return code type is return
			else if (downloadInstallCommands != null && downloadInstallCommands.ReturnType == ReturnCodeType.Return)
			{
				//Check the format of the RC
				if (!StringUtilities.ValidateReturnCode(downloadInstallCommands.RC))
				{
					checkInstallResult = false;
					LogUtil.Logger.Info(String.Format("Error format of return codes"));
				}
				else
				{
					if (IsDpinstUpdate(update))
					{
						if (output >= 0)
						{
							checkInstallResult = true;
						}
						LogUtil.Logger.Info(String.Format("Is dpinst update, Installation return code: " + output.ToString() + ", check result is: " + checkInstallResult.ToString()));
					}
					else
					{
						// Success needs the exit code to equal one of the RC values; e.g. RC
						// listing 0 and 7 with exit code 7 gives true.
						long[] expectOutput = new long[0];
						expectOutput = StringUtilities.ExtractDataFromRCString(downloadInstallCommands.RC);
						for (index = 0; index < expectOutput.Length; index++)
						{
							if (expectOutput[index] == output)
							{
								checkInstallResult = true;
								break;
							}
						}
						LogUtil.Logger.Info(String.Format("Expected return code: " + downloadInstallCommands.RC + ", Installation return code: " + output.ToString()));
					}
				}
				
			}
			else if (downloadInstallCommands != null && downloadInstallCommands.ReturnType == ReturnCodeType.ReturnFail)
			{
				// Check the format of RCfailure
				if (!StringUtilities.ValidateRCfailure(downloadInstallCommands.RCfailure))
				{
					checkInstallResult = false;
					LogUtil.Logger.Info(String.Format("Error format of failure return codes"));
				}
				else
				{
					// Each RCfailure value is a bit mask, and success requires that no mask shares
					// a bit with the exit code. Example: masks 0x8 and 0x10 with exit 0x3 both
					// give 0, so true; exit 0x9 hits 0x8 and stops with false. An empty mask list
					// leaves the result unchanged.
					long andPara = 0;
					long[] RCfailureArray = new long[0];
					RCfailureArray = StringUtilities.ExtractDataFromRCFailureString(downloadInstallCommands.RCfailure);
					for (index = 0; index < RCfailureArray.Length; index++)
					{
						andPara = RCfailureArray[index] & output;
						if (andPara == 0)
						{
							checkInstallResult = true;
						}
						else
						{
							checkInstallResult = false;
							break;
						}
					}
					LogUtil.Logger.Info(String.Format("Expected failure return code: " + downloadInstallCommands.RCfailure + ", Installation return code: " + output.ToString()));
				}
			}
			return checkInstallResult;
		}

        /// <summary>
        /// Detects dpinst installs by finding "dpinst" in the first install command line before its
        /// first ".exe", ignoring case; e.g. "C:\drv\DPInst.exe /q" matches. A missing package part
        /// or an empty command list gives false.
        /// </summary>
        private bool IsDpinstUpdate(Update update) 
		{
			bool bDpinst = false;
			if (update != null &&
				update.Package != null &&
				update.Package.Install != null &&
				update.Package.Install.Cmdline != null &&
				update.Package.Install.Cmdline.Length != 0)
			{
				string strTemp = update.Package.Install.Cmdline[0].Commad.ToLower();
				int index = strTemp.IndexOf(".exe");
				if (index != -1)
				{
					if (strTemp.Substring(0, index).Contains("dpinst"))
					{
					    bDpinst = true;
					}
				}
			}
			return bDpinst;
		}

        /// <summary>
        /// Returns the command unchanged unless it mentions msiexec or .msi. Everything up to and
        /// including "msiexec.exe" (11 chars) or "msiexec" (7 chars) is replaced by the msiexec
        /// path under the substituted %WINDOWS% folder, and the rest is kept. For example, "msiexec
        /// /i a.msi" becomes that path followed by " /i a.msi". For a .msi, the text from the
        /// expanded %PACKAGEPATH% onward becomes the argument of "msiexec.exe /i"; if that path is
        /// not found, nothing changes.
        /// </summary>
        private static string CheckIsMsiOrMsu(string command)
        {
            string cmd = command;
            string tempStr = command.ToLower();
            if (tempStr.Contains("msiexec.exe"))
            {
                int index = tempStr.IndexOf("msiexec.exe");
                string cmdPara = command.Substring(index + 11);
                cmd = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe" + cmdPara;
            }
            else if (tempStr.Contains("msiexec"))
            {
                int index = tempStr.IndexOf("msiexec");
                string cmdPara = command.Substring(index+7);
                cmd = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe" + cmdPara;
            }
            else if (tempStr.Contains(".msi"))
            {
                int index = tempStr.IndexOf(PathExpander.substitute("%PACKAGEPATH%").ToLower());
                if (index >= 0)
                {
                    string cmdPara = command.Substring(index);
                    cmd = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe /i " + cmdPara;
                }
            }
            return cmd;
        }
    }
}
