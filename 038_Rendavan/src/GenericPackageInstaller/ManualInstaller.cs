/*
 * Runs a package's manual-install command through the Windows service, as a command or a shell
 * call depending on the package's ManualInstall type. Without an extract command, the command file
 * itself must be trusted. With one, the /DIR target is first rewritten to %PACKAGEPATH%, the
 * extractor is checked, files are extracted if needed, and the command file is checked afterwards.
 * The shared cmd and args fields are filled by GetCmdArgs before any of these checks use them.
 */
using System;
using System.IO;
using Rendavan.Beans;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.Util;
using Telrevex.XmlPackageProcessor;
using static Rendavan.Util.MetricEventFactory;

namespace Rendavan.GenericPackageInstaller
{
	public class ManualInstaller : GenericPackageInstaller
	{
		public ManualInstaller(Update update):base(update)
		{
		}
		
		public override bool InstallUpdate(ref int iReturnCode)
		{
			ManualInstallCommands manualICmds = null;

			try
			{
				#region cupdate 3.1 fix for upper level directory problem
				// A package without manual-install commands skips everything and returns false.
				manualICmds = update.GetManualInstallCommands;
				if(manualICmds != null)
				{
					if(manualICmds.ExtractCommand == null || manualICmds.ExtractCommand.Length == 0)
					{
						// The command is expanded and split into cmd and args. With no extract
						// command nothing is extracted, so cmd must already exist in order to be
						// trusted.
						GetCmdArgs(PathExpander.getExpandedPath(manualICmds.ManualInstallCommand, true), ref cmd, ref args);
						TrustStatus trustStatus = FileValidator.GetTrustStatus(cmd);

						if (trustStatus != TrustStatus.Trusted)
						{
							if(!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
								EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
							// Code 1000 marks a failed signature check; the update ID is added to
							// UpdatesSignatureFailed only once.
							iReturnCode = 1000;

							if (trustStatus == TrustStatus.NotFound)
							{
								LogUtil.Logger.Error("Package Signature Verification Failed because file is not found, ID:" + update.Id);
							}
							else
							{
								LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
								NewMetricCollection.Exception(new ExceptionEventTaskParams { ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id }, "");
							}

							return false;
						}
					}
					else
					{
						// This is the same /DIR rewrite as in the INF installer, but "/DIR" is
						// matched case-sensitively and the install command lists are tested for
						// null directly. The path starts five characters after "/DIR" and ends at
						// the next space.
						if(!update.Package.ExtractCommand.Command.Contains("%PACKAGEPATH%") && update.Package.ExtractCommand.Command.Contains("/DIR"))
						{
							string subPath = update.Package.ExtractCommand.Command;
							subPath = subPath.Substring(subPath.IndexOf("/DIR")+5);
							if(subPath.Contains(" "))
							{
								subPath = subPath.Substring(0, subPath.IndexOf(" "));
							}

							update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(subPath, "%PACKAGEPATH%");

							if(update.Package.Install.Cmdline!=null)
							{
								update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(subPath, "%PACKAGEPATH%");
							}

							if(update.Package.Install.INFCmd!=null)
							{
								update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(subPath, "%PACKAGEPATH%");
							}

							if(update.Package.ManualInstall!=null)
							{
								update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(subPath, "%PACKAGEPATH%");
							}

							// Read again so that ManualInstallCommand and ExtractCommand come from
							// the rewritten package.
							manualICmds = update.GetManualInstallCommands;
						}
						// cmd and args are taken from the rewritten command before extraction, so
						// cmd may name a file that only extraction creates.
						GetCmdArgs(PathExpander.getExpandedPath(manualICmds.ManualInstallCommand, true), ref cmd, ref args);
						// With an extract command, the file checked here is the extractor up to its
						// first ".exe" (or the whole command when it has none); the manual-install
						// command is checked below, once it is there.
						string commandPath = GetExtractorPath(manualICmds.ExtractCommand);
						TrustStatus trustStatus = FileValidator.GetTrustStatus(Path.Combine(update.LocalPath, commandPath));
						if (trustStatus != TrustStatus.Trusted)
						{
							if(!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
								EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
							iReturnCode = 1000;

							if (trustStatus == TrustStatus.NotFound)
							{
								LogUtil.Logger.Error("Package Signature Verification Failed because file is not found, ID:" + update.Id);
							}
							else
							{
								LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + trustStatus.ToString());
								NewMetricCollection.Exception(new ExceptionEventTaskParams { ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id }, "");
							}

							return false;
						}
					}
# endregion


					// Extraction is skipped for PRELOAD repositories and whenever cmd is already
					// on disk, so an existing command file is reused as it is.
					if(RepositoryTypes.PRELOAD != update.RepositoryType && !FileExist(cmd))
						ExtractFiles(manualICmds.ExtractCommand);

					// If the file is still missing after extraction, the method sets return code
					// -1 and returns FILE_NOT_FOUND.
					if(!FileExist(cmd))
					{
						LogUtil.Logger.Info(string.Format("Update {0} manual install file is not exist", update.Title));
						iReturnCode = -1;
						return FILE_NOT_FOUND;
					}

					// With an extract command, the file the service runs is checked too, whether
					// extracted or already there; without one it was checked above.
					if(!string.IsNullOrEmpty(manualICmds.ExtractCommand))
					{
						TrustStatus commandTrustStatus = FileValidator.GetTrustStatus(cmd);
						if (commandTrustStatus != TrustStatus.Trusted)
						{
							if(!EnvironmentManager.UpdatesSignatureFailed.Contains(update.Id))
								EnvironmentManager.UpdatesSignatureFailed.Add(update.Id);
							iReturnCode = 1000;
							LogUtil.Logger.Error("Package Signature Verification Failed, ID:" + update.Id + "; TrustStatus:" + commandTrustStatus.ToString());
							NewMetricCollection.Exception(new ExceptionEventTaskParams { ExceptionInfo = "Package Signature Verification Failed, ID:" + update.Id }, "");
							return false;
						}
					}

					LogUtil.Logger.Info(string.Format("Update {0} is being install using Windows Service", update.Title));
					// The working folder is ServerURL for PRELOAD and LocalPath otherwise;
					// iReturnCode takes the service's result.
					if(update.Package.ManualInstall.Type == ManualInstallType.WindowsCommand)
					{
						if(update.RepositoryType == RepositoryTypes.PRELOAD)
							iReturnCode = WindowsServiceInstaller.ExecuteCommand(update.ServerURL, cmd, args);
						else
							iReturnCode = WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
					}
					else if(update.Package.ManualInstall.Type == ManualInstallType.Shell)
					{
						if(update.RepositoryType == RepositoryTypes.PRELOAD)
							iReturnCode = WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
						else
							iReturnCode = WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
					}

					// True is returned once the checks pass, whatever code the service gave; that
					// outcome is only in iReturnCode.
					return true;
				}
				return false;

			}
			catch(Exception)
			{
				LogUtil.Logger.Warn(string.Format("An error ocurred trying to install {0} update", update.Title));
			}

			// An exception after the checks is logged and the method returns false.
			return false;
		}
	}
}
