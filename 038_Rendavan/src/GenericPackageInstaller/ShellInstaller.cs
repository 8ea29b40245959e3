/*
 * Installs an update by running its command line through WindowsServiceInstaller.ExecuteShell and
 * deciding success from the exit code. InstallUpdate rewrites msiexec commands with
 * CheckIsMsiOrMsu and splits the result into the inherited cmd and args. It then checks the trust
 * status of the command, or of the extractor when the package has an extract command. Next it
 * extracts unless the repository is PRELOAD and runs the command. Finally it judges the exit code
 * against the cancel list, the RC success list or the RCFAILURE masks, in that order.
 */
using System;
using System.Collections;
using System.IO;

using Evritra.VantageService.Utilities;

using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.Engine;

using Telrevex.Util;
using Telrevex.XmlPackageProcessor;

using Rendavan.Util;
using Evritra.CertificateValidation;

namespace Rendavan.GenericPackageInstaller
{
	public class ShellInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Exit code of the last run; stays int.MinValue until ExecuteShell returns.
		/// </summary>
		private int output = int.MinValue;
		public ShellInstaller(Update update)
			:base(update)
		{
		}

		#region GenericPackageInstaller implementation
		/// <summary>
		/// Returns true only when the process return code matches the RC list or passes the
		/// RCFAILURE mask check. A failed signature check sets iReturnCode to 1000 and returns
		/// false. Other exceptions are logged and make it return false.
		/// </summary>
		public override bool InstallUpdate(ref int iReturnCode)
		{
			InstallCommands installCommand = null;
			bool retval = false;

			int cancel_length = 0, retcancel_length = 0;
			long[] rccancels=new long[0];
			bool isCancel = false;

			try
			{
				installCommand = base.update.GetInstallCommands;

				// Commands without msiexec or .msi come back unchanged, so result is the command
				// to run in either branch below.
				string result = CheckIsMsiOrMsu(installCommand.InstallCommand);
				if (!string.IsNullOrEmpty(result))
				{
					EnvironmentManager.Instance.InstallerName = result;
				}

				// install package is not huge
				if (installCommand.ExtractCommand == null || installCommand.ExtractCommand.Length == 0)
				{

                    // The trust check below looks at the expanded command path held in cmd.
                    GenericPackageInstaller.GetCmdArgs(PathExpander.getExpandedPath(result,true), ref cmd, ref args);

                    TrustStatus trustStatus = FileValidator.GetTrustStatus(cmd);
                    if (trustStatus != TrustStatus.Success)
                    {
                        // The shared list gets each update id once, however often its check fails.
                        if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                        {
                            EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                        }

                        iReturnCode = 1000;

                        // A missing file is only logged; other trust failures are also sent as an
                        // exception metric.
                        if (trustStatus == TrustStatus.FileNotFound)
                        {
                            LogUtil.Logger.Error("Package Signature Verification Failed because file is not found, ID:" + update.Id);
                        }
                        else
                        {
                            LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
                            NewMetricCollection.Exception(new Util.MetricEventFactory.ExceptionEventTaskParams()
                            {
                                ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id
                            });
                        }

                        return false;
                    }
                }// package is huge
                else
				{

					if (!this.update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%") && this.update.Package.ExtractCommand.Command.Contains("/DIR"))
					{
						string path = this.update.Package.ExtractCommand.Command;
						path = path.Substring(path.IndexOf("/DIR") + 5);

						if (path.Contains(" "))
						{
							path = path.Substring(0, path.IndexOf(" "));
						}

						this.update.Package.ExtractCommand.Command = this.update.Package.ExtractCommand.Command.Replace(path, "%PACKAGEPATH%");

						if (result != null)
						{
							this.update.Package.Install.Cmdline[0].Commad = this.update.Package.Install.Cmdline[0].Commad.Replace(path, "%PACKAGEPATH%");
						}

						if (installCommand.InfFile != null)
						{
							this.update.Package.Install.INFCmd[0].INFfile = this.update.Package.Install.INFCmd[0].INFfile.Replace(path, "%PACKAGEPATH%");
						}

						if (this.update.Package.ManualInstall != null)
						{
							this.update.Package.ManualInstall.Cmdline[0].Commad = this.update.Package.ManualInstall.Cmdline[0].Commad.Replace(path, "%PACKAGEPATH%");
						}

						// Re-read after the rewrite so installCommand and result carry
						// %PACKAGEPATH%.
						installCommand = this.update.GetInstallCommands;
						result = CheckIsMsiOrMsu(installCommand.InstallCommand);
					}
                    // if Msi or Msu is invalid, will throw exception to stop installation
                    if (result != null)
                    {
                        GenericPackageInstaller.GetCmdArgs(PathExpander.getExpandedPath(result, true), ref cmd, ref args);
                    }

                    //extract file sigining check
                    string extractFile = GetExtractorPath(installCommand.ExtractCommand);

                    // The extractor path is resolved under update.LocalPath.
                    TrustStatus trustStatus = FileValidator.GetTrustStatus(Path.Combine(update.LocalPath, extractFile));

                    if (trustStatus != TrustStatus.Success)
                    {
                        if (!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
                        {
                            EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
                        }

                        iReturnCode = 1000;

                        if (trustStatus == TrustStatus.FileNotFound)
                        {
                            LogUtil.Logger.Error("Package Signature Verification Failed because file is not found, ID:" + update.Id);
                        }
                        else
                        {
                            LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
                            NewMetricCollection.Exception(new Util.MetricEventFactory.ExceptionEventTaskParams()
                            {
                                ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id
                            });
                        }

                        return false;
                    }
                }
                // PRELOAD packages skip extraction and run from ServerURL instead of LocalPath.
                if ( update.RepositoryType != RepositoryTypes.PRELOAD ) 
				{
					this.ExtractFiles(installCommand.ExtractCommand);
				}
					
				 this.progress = 75;
				 // Execution continues either way, and the return-code checks below may overwrite
				 // retval.
				 if(!FileExist(cmd))
				 {
				 	retval=FILE_NOT_FOUND;
				 }

				LogUtil.Logger.Info(string.Format("Update {0} is being install using Windows Service",update.Title));


				if (update.RepositoryType == RepositoryTypes.PRELOAD)
				{
					output = WindowsServiceInstaller.ExecuteShell(update.ServerURL,cmd,args);
				}
				else
				{
					output = WindowsServiceInstaller.ExecuteShell(update.LocalPath,cmd,args);
				}

				// The caller gets the raw exit code, whatever the verdict.
				iReturnCode = output;
			}
			catch(Exception)
			{
				// Any exception returns false and skips the code checks below; the finally still
				// sets progress to 99 first.
				LogUtil.Logger.Warn(string.Format("An error ocurred trying to install {0} update",update.Title));
				return false;
			}
			finally
			{
				this.progress = 99;
			}
			// Sets isCancel when the exit code is in the RCcancel list.
			if(installCommand != null)
			{
				if(installCommand.RCcancel != "")
				{
					rccancels = StringUtilities.ExtractDataFromRCString(installCommand.RCcancel);
					retcancel_length = rccancels.Length;
					for(cancel_length=0; cancel_length < retcancel_length; cancel_length++)
					{
						if(rccancels[cancel_length] == output)
						{	
							isCancel = true;
							break;
						}
					}
				}	
			}

			
			// A cancel code wins over the other lists: an exit code found in both RCcancel and RC
			// still yields false.
			if(installCommand != null & isCancel)
			{
				if (!StringUtilities.ValidateReturnCode(installCommand.RCcancel))
				{ 
					retval = false;
					LogUtil.Logger.Info(string.Format("Error format of return codes"));
				}
				else
				{
					long[] cancelCodes = new long[0];
					cancelCodes = StringUtilities.ExtractDataFromRCString(installCommand.RCcancel);

					for(int i = 0; i< cancelCodes.Length; i++)
					{	
						if(cancelCodes[i] == output)
						{
							retval = false;
							break;
						}
					}
	
					LogUtil.Logger.Info(string.Format("Expected return cancel code: " + installCommand.RCcancel + ", Installation return code: " + output));
				}				
			}	
			else if(installCommand != null && installCommand.ReturnType == ReturnCodeType.RC)
			{
				// Sets true only for an exit code in the success list; otherwise retval keeps its
				// earlier value.
				if (!StringUtilities.ValidateReturnCode(installCommand.RC))
				{ 
					retval = false;
					LogUtil.Logger.Info(string.Format("Error format of return codes"));
				}
				else
				{
					long[] successCodes = new long[0];
					successCodes = StringUtilities.ExtractDataFromRCString(installCommand.RC);
		
					for(int i = 0; i< successCodes.Length; i++)
					{	
						if(successCodes[i]==output)
						{
							retval = true;
							break;
						}
					}
				
					LogUtil.Logger.Info(string.Format("Expected return code: " + installCommand.RC + ", Installation return code: " + output));
				}			
			}
			else if(installCommand != null && installCommand.ReturnType == ReturnCodeType.RCFAILURE)
			{

				// Any mask sharing a bit with the exit code fails the install: mask 6 and exit
				// code 4 overlap in 4, giving false, while exit code 1 gives 0 and true. With no
				// masks, retval is unchanged.
				if (!StringUtilities.ValidateRCfailure(installCommand.RCfailure))
				{ 
					retval = false;
					LogUtil.Logger.Info(string.Format("Error format of failure return codes"));
				}
				else
				{
					long overlap = 0;
					long[] failureMasks = new long[0];
					failureMasks = StringUtilities.ExtractDataFromRCFailureString(installCommand.RCfailure);
			
					for(int i = 0; i< failureMasks.Length; i++)
					{	
						overlap = (failureMasks[i] & output);

						if (overlap == 0)
						{
							retval = true;
						}
						else
						{
							retval = false;
							// Collects the 1-based positions of the overlapping bits, counted from
							// the right: overlap 4 is "100", giving position 3.
							string answer = Convert.ToString(overlap, 2);
							ArrayList indexFaults = new ArrayList();
							for(i = answer.Length; i > 0; i--)
							{
								if (answer.Substring(i - 1,1) == "1")
								{
									indexFaults.Add((answer.Length+1)-i);
								}					
							}
							break;
						}
					}
						
					LogUtil.Logger.Info(string.Format("Expected failure return code: " + installCommand.RCfailure + ", Installation return code: " + output));
				}
			}

			// With a ReturnType other than RC or RCFAILURE and no cancel match, retval is returned
			// as it was set before.
			return retval;

		}
		#endregion

        /// <summary>
        /// Check wether the command line is a msi or msu installer
        /// If it is a package, will make sure the path requirement is met
        /// Input command such as : Msiexec.exe /i %packagepath%\package.msi
        /// </summary>
        private static string CheckIsMsiOrMsu(string command)
		{
			// Matches "msiexec.exe" before the bare "msiexec" so the ".exe" is not copied again. A
			// bare .msi is wrapped in "msiexec /i" only if the %PACKAGEPATH% expansion appears in
			// it. The arguments keep their case.
			string result = command;
			string source = command.ToLower();
			if (source.Contains("msiexec.exe"))
			{
				// Trace: "Msiexec.exe /i %packagepath%\package.msi" finds msiexec.exe at 0 and
				// keeps " /i %packagepath%\package.msi" after its 11 characters. It then prefixes
				// the lower-cased expanded %WINDOWS% plus system32\msiexec.exe, with no separator
				// added between the two.
				int index = source.IndexOf("msiexec.exe");
				string data = command.Substring(index + 11);

				result = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe" + data;
			}
			else if(source.Contains("msiexec"))
			{
				int index = source.IndexOf("msiexec");
				string data = command.Substring(index + 7);

				result = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe" + data;
			}
			else if (source.Contains(".msi"))
			{
				// Finds the expanded %PACKAGEPATH% in the lower-cased command; text before it is
				// dropped, and if it is absent the command is returned unchanged.
				int index = source.IndexOf(PathExpander.substitute("%PACKAGEPATH%").ToLower());
				if (index >= 0)
				{
					string data = command.Substring(index);
					result = PathExpander.substitute("%WINDOWS%").ToLower() + "system32\\msiexec.exe /i " + data;
				}
			}

			return result;
		}

	}
}
