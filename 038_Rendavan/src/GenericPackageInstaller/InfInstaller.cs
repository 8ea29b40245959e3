/*
 * Installs a driver update from an INF file through the Windows service. InstallUpdate rewrites an
 * extract command's /DIR target to %PACKAGEPATH%, checks the extractor's signature, and extracts
 * the files unless the repository is PRELOAD. INFParser then picks the hardware IDs in the INF
 * that this machine reports. Each ID goes to ExecuteInf in turn, and if none succeeds, to
 * ExecuteInfByCompatibleID; the first nonzero result ends the attempts.
 */
using System;
using Rendavan.Beans;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.Util;
using System.IO;
using System.Runtime.InteropServices;
using static Rendavan.Util.MetricEventFactory;

namespace Rendavan.GenericPackageInstaller
{
	public class InfInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Token expanded by PathExpander.getExpandedPath; the rewrite below puts it in place of
		/// the literal /DIR folder.
		/// </summary>
		private const string PACKAGEPATH = "%PACKAGEPATH%";
		[MarshalAs(UnmanagedType.LPStr)]
		private string infFilePath;

		public InfInstaller(Update update):base(update)
		{
		}

		/// <summary>
		/// Virtual method that will be called when the AsyncWorker class executes the install thread.
		/// </summary>
		public override bool InstallUpdate(ref int iReturnCode)
		{
			char [] delimitor			= new char[]{','};
			bool installed					= false;
			InstallCommands iCmds		= null;
			string[] IDs				= null;
			
			try
			{
				iCmds = update.GetInstallCommands;

				#region cupdate 3.1 fix for upper level directory problem
				// This runs only when the extract command has a /DIR target (in any case) and no
				// token yet. The +5 skips "/DIR" and one separator, and the path ends at the next
				// space: for "x.exe /DIR=C:\t\d /S", subPath is "C:\t\d", and it is replaced by
				// the token in the extract, install, INF and manual-install commands.
				if(!update.Package.ExtractCommand.Command.Contains(PACKAGEPATH) && update.Package.ExtractCommand.Command.IndexOf("/DIR", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					string subPath = update.Package.ExtractCommand.Command;
					subPath = subPath.Substring(subPath.IndexOf("/DIR", StringComparison.OrdinalIgnoreCase)+5);
					if(subPath.Contains(" "))
					{
						subPath = subPath.Substring(0, subPath.IndexOf(" "));
					}

					update.Package.ExtractCommand.Command = update.Package.ExtractCommand.Command.Replace(subPath, PACKAGEPATH);

					if(iCmds.InstallCommand!=null)
					{
						update.Package.Install.Cmdline[0].Commad = update.Package.Install.Cmdline[0].Commad.Replace(subPath, PACKAGEPATH);
					}

					if(iCmds.InfFile!=null)
					{
						update.Package.Install.INFCmd[0].INFfile = update.Package.Install.INFCmd[0].INFfile.Replace(subPath, PACKAGEPATH);
					}
					
					if(update.Package.ManualInstall!=null)
					{
						update.Package.ManualInstall.Cmdline[0].Commad = update.Package.ManualInstall.Cmdline[0].Commad.Replace(subPath, PACKAGEPATH);
					}

					// Read again so that iCmds is built from the rewritten commands.
					iCmds = update.GetInstallCommands;
				}
				#endregion

				string commandPath = GetExtractorPath(iCmds.ExtractCommand);

				// The extractor is checked relative to update.LocalPath. Any status other than
				// Trusted, including a missing file, stops the install with code 1000; every
				// status except NotFound also raises a metric event.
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

				if(update.RepositoryType!=RepositoryTypes.PRELOAD)
					ExtractFiles(iCmds.ExtractCommand);
				
				//extract
				progress=75;
				
				// PRELOAD files are used where they are, so ServerURL becomes the current
				// directory.
				if(this.update.RepositoryType == RepositoryTypes.PRELOAD)
				{
					System.Environment.CurrentDirectory = this.update.ServerURL;
				}
			
				// iCmds.InfFile takes the expanded %PACKAGEPATH% form only when that file exists;
				// otherwise the name is kept as given.
				if(GenericPackageInstaller.FileExist(PathExpander.getExpandedPath(PACKAGEPATH+"\\"+iCmds.InfFile)))
				{
					infFilePath = PathExpander.getExpandedPath(PACKAGEPATH+"\\"+iCmds.InfFile);
					iCmds.InfFile = PathExpander.getExpandedPath(PACKAGEPATH+"\\"+iCmds.InfFile);
				}
				else
				{
					infFilePath = iCmds.InfFile;
				}

				
				if(!GenericPackageInstaller.FileExist(iCmds.InfFile))
				{
					LogUtil.Logger.Info(string.Format("File {0} do not exist", iCmds.InfFile));
					installed = FILE_NOT_FOUND;
					iReturnCode = -1;
				}
				else
				{
			
					// INFParser throws when it finds no manufacturer line, applicable section,
					// device line or present hardware ID; the catch logs this and false is
					// returned. HardwareID holds comma-separated IDs with no trailing comma.
					INFParser parser 	= new INFParser(iCmds.InfFile, iCmds.Manufacturer, iCmds.DeviceDescriptors);
					IDs 				= parser.HardwareID.Split(delimitor);
					
					foreach(string ID in IDs)
					{	
						LogUtil.Logger.Info(string.Format("Installing {0} update with hardware id: {1}", update.Title, ID));
						LogUtil.Logger.Trace("Values to use for the INF installation (the windows service is required)-> INF path: "+iCmds.InfFile+", HardwareID: "+ID);
						// A nonzero service result counts as success and stops the loop; each
						// failure sets iReturnCode to 0.
						if (WindowsServiceInstaller.ExecuteInf(EnvironmentManager.GetAppDataFolder(), iCmds.InfFile, ID) != 0)
						{
							installed = true;
							LogUtil.Logger.Info(string.Format("{0}update with hardware ID {1} was installed succesfully under windows service", update.Title, ID));
							break;
						}
						else
						{
							iReturnCode = 0;
							LogUtil.Logger.Warn(string.Format("{0} update installation failed with hardware id {1}", update.Title, ID));
						}
					}

					if(!installed)
					{
						// The same IDs are retried as compatible IDs, but only when every
						// hardware-ID attempt failed.
						foreach(string ID in IDs)
						{
							LogUtil.Logger.Info(string.Format("Installing {0} update with compatible id: {1}", update.Title, ID));

							if (WindowsServiceInstaller.ExecuteInfByCompatibleID(EnvironmentManager.GetAppDataFolder(), iCmds.InfFile, ID) != 0)
							{
								installed = true;
								LogUtil.Logger.Info(string.Format("{0} update with compatible hardware ID {1} was installed succesfully under windows service", update.Title, ID));
								break;
							}
							else
							{
								iReturnCode = 0;
								LogUtil.Logger.Warn(string.Format("{0} update installation failed with hardware id {1}", update.Title, ID));
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				LogUtil.Logger.Warn(string.Format("An error ocurred trying to install {0} update: {1}", update.Title, ex));
			}
			finally
			{
				// Runs on every path, including the early return after a failed signature check.
				progress = 99;
			}

			return installed;
		}
	}
}
