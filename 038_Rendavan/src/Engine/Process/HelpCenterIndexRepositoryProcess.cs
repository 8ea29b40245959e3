/*
 * Finds an update repository (a share, a local path, or an HTTPS location), reads the package
 * descriptors that match this machine, and turns them into candidate updates on the session.
 * PreProcess resolves the configured location into shareName, Start connects and fills
 * descriptors, and PostProcess maps each descriptor to an update bean. The phases must run in that
 * order because each one reads the field the previous one set. Cancel only raises a flag, which
 * IsFinished checks between steps and turns into a UserCancelException.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using System.Management;

using Rendavan.Environment;
using Rendavan.Util;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Rendavan.Sdk.Event;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation;

using Telrevex.Helpcenter;
using Rendavan.Egather;

using System.Threading;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Process in charge of index the candidate update list in order to create the session that will be passed to the Update Process
	/// </summary>
	public class HelpCenterIndexRepositoryProcess : AbstractProcess
	{
		#region Vars and props

		/// <summary>
		/// Shared environment settings that supply the MTM, the dock machine type, the QOS values
		/// and the HTTPS download settings read in _Start.
		/// </summary>
		private static Rendavan.Environment.EnvironmentManager env = Rendavan.Environment.EnvironmentManager.Instance;
		/// <summary>
		/// Opens the share in _Start for non-HTTPS locations, and the finally block there closes it
		/// again.
		/// </summary>
		private IUncAuthenticator unc = new Rendavan.UNC_Authenticator.RendavanUNCAuthenticator();
		/// <summary>
		/// Resolved repository location written by PreProcess and read by both Start and
		/// PostProcess.
		/// </summary>
		private string shareName;
		/// <summary>
		/// Both counters are only reported in the progress event, and they stay at -1 when the
		/// parameterless constructor is used.
		/// </summary>
		private int indexRep = -1;
		private int totalReps = -1;
		/// <summary>
		/// Filled by _Start; if it is null or empty, PostProcess produces an empty update list.
		/// </summary>
		private Descriptor[] descriptors;
		private string strRepLocation;
		private const string PROCESS_NAME = "HelpCenterIndexRepositoryProcess";
		private const string GROUP_PROCESS_NAME = "HelpCenterGroup";

		private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate;
		/// <summary>
		/// Base folder for each update's LocalPath, which appends the descriptor's parent folder
		/// name.
		/// </summary>
		private static string TEMP_FOLDER = EnvironmentManager.GetAppDataFolder() + @"session\Repository\";
		private const string DOUBLE_SLASH = @"\\";

		/// <summary>
		/// Set by Cancel and read by IsFinished at each checkpoint.
		/// </summary>
		private bool finished = false;
		private bool bForDockFirmware = false;
        private bool bIsNeedCmdFilter = true;
        #endregion


        #region Constructor

        /// <summary>
        /// Stores its arguments without checking them; the location is resolved later, in
        /// PreProcess.
        /// </summary>
        public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate,
            bool forDockFirmware = false, bool isNeedCmdFilter = true)
		{
			bForDockFirmware = forDockFirmware;
            bIsNeedCmdFilter = isNeedCmdFilter;
            indexRep = nIndex;
			totalReps = nTotal;
			strRepLocation = strLocation;
			sfolderDelegate = sfDelegate;
		}

        /// <summary>
        /// Leaves strRepLocation null; Main uses this constructor.
        /// </summary>
        public HelpCenterIndexRepositoryProcess()
		{
		}

		#endregion

		#region AbstractProcess overrides

		/// <summary>
		/// Builds a new event on every read, combining the database manager's overall progress and
		/// the static current search folder with this instance's repository index and location.
		/// </summary>
		public override IEvent progress
		{
			get 
			{
                return new SearchLocalProcessEvent()
				{
					Progress = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Progress(),
					ProcessName = processName,
					GroupProcessName = GroupProcessName,
					indexRep = indexRep,
					totalReps = totalReps,
					CurrentLocalRepository = strRepLocation,
					CurrentSearchingFolder = Telrevex.Helpcenter.LocalRepository.RepositoryFolderSearch.CurrentSearchingFolder

				};
			}
		}

		/// <summary>
		/// Any failure inside the try, including a cancellation raised by IsFinished there, is
		/// rethrown as LocalRepositoryDatabaseException.
		/// </summary>
		public override void PreProcess()
		{
			KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.SearchingForPackages);
			IsFinished();

			try
			{
				shareName = SearchLocalRepository(strRepLocation);
				LogUtil.Logger.Info("'Share name' to use: " + shareName);

				IsFinished();
				if (sfolderDelegate != null)
				{
					// The delegate is called once with null and then installed as a static on
					// RepositoryFolderSearch, so later folder searches report through it.
					sfolderDelegate(null);
					Telrevex.Helpcenter.LocalRepository.RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
				}
			}
			catch (System.Exception e)
			{
				LogUtil.Logger.Error("It wasn't possible to get the local repository share name, throwing exception...");
				throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(e.Message,e);
			}
			IsFinished();

		}

		/// <summary>
		/// A location that doesn't start with a drive token is returned unchanged, in its original
		/// casing. With a token, the rest of the path is appended to each drive letter in turn. The
		/// first drive whose descriptor lookup returns at least one entry wins. For example,
		/// "%XMEDIA%\Repo" gives "\REPO", so drive "E:" is probed as "E:\REPO".
		/// </summary>
		protected string SearchLocalRepository(string strOriginalLocation)
		{
			string sReturnLocation = strOriginalLocation;

			const string XMEDIA = "%XMEDIA%";
			const string ANYDRV = "%ANYDRV%";

			strOriginalLocation = strOriginalLocation.ToUpper();

			//this means that the user is looking for the local repository through the use of our systemvariable
			if (strOriginalLocation.StartsWith(XMEDIA) || strOriginalLocation.StartsWith(ANYDRV))
			{
				string sPath = strOriginalLocation;
				string sDrive = null;

				// Both replacements remove the token wherever it appears, not only at the start.
				sPath = sPath.Replace(XMEDIA, string.Empty);
				sPath = sPath.Replace(ANYDRV, string.Empty);

				bool bAllDrive = strOriginalLocation.StartsWith(ANYDRV);

				if (!bAllDrive)
					LogUtil.Logger.Info("The XMEDIA systrem variables is used, the application will start searching the local repository from all removable drives.");
				else
					LogUtil.Logger.Info("The ANYDRV systrem variables is used, the application will start searching the local repository from all drives.");

				bool bFound = false;
				int nTryCount = 0;
				// Normally runs once. A ManagementException restarts the WMI service and retries a
				// single time; a second failure is rethrown.
				while (true)
				{
					try
					{
						// Drive types 2, 3 and 5 are removable, local fixed, and compact disc
						// drives.
						using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5")))
						using (ManagementObjectCollection drives = searcher.Get())
						foreach (ManagementBaseObject data in drives)
						{
							string driveLetter = data["DeviceID"].ToString().Trim();

							if(driveLetter.Length > 0)
							{
								bool bIsRemovableRealDisk = false;
								// A fixed disk counts as removable only if some physical drive
								// behind one of its partitions reports a USB or 1394 interface.
								// Types 2 and 5 count as removable directly.
								if(data["DriveType"].ToString() == "3")
								{
									using (ManagementObjectSearcher diskPartitionSearcher = new ManagementObjectSearcher(
										string.Format("ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition", data["DeviceID"])))
									using (ManagementObjectCollection partitions = diskPartitionSearcher.Get())
									foreach (ManagementObject local in partitions)
									{
										using (ManagementObjectSearcher physicalDiSearcher = new ManagementObjectSearcher(
											string.Format("ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition",local["DeviceID"])))
										using (ManagementObjectCollection physicalDisks = physicalDiSearcher.Get())
										foreach (ManagementObject physicalDiskProp in physicalDisks)
										{
											if(physicalDiskProp["InterfaceType"].ToString().ToUpper() == "USB" || physicalDiskProp["InterfaceType"].ToString().ToUpper() == "1394")
											{
												bIsRemovableRealDisk = true;
												break;
											}
										}

										if(bIsRemovableRealDisk)
											break;
									}
								}
								else
									bIsRemovableRealDisk = true;
								
								try
								{
									// With ANYDRV every listed drive is probed; with XMEDIA only
									// the removable ones are.
									if (bAllDrive || bIsRemovableRealDisk)
									{
										sDrive = driveLetter + sPath;
										// Called without target, QOS or language filters, so any
										// descriptor at all proves that the repository exists
										// there. Errors are swallowed, so a drive that can't be
										// read is skipped.
										Descriptor[] dsc = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.GetDescriptors(sDrive, null, null, null, null, bForDockFirmware, true);

										if (dsc != null && dsc.Length > 0)
										{
											bFound = true;
											// Leaves the drive loop; the break after the try then
											// leaves the retry loop.
											break;
										}
									}
								}
								catch (System.Exception)
								{
								}
							}
						}
					}
					catch (ManagementException e)
					{
						if (nTryCount < 1)
						{
							nTryCount++;

							Tools.RestartWMIService();
							continue;
						}

						throw e;
					}

					break;
				}

				if (bFound)
				{
					// sDrive holds the last path probed, which is the match here because the probe
					// loop stopped on it.
					sReturnLocation = sDrive;
				}
				else
				{
					string sLog = (strOriginalLocation.StartsWith(XMEDIA) ? "All removable disks " : "All local disks ") + "didn't have the valid local repository,  an exception is going to be thrown";
					LogUtil.Logger.Error(sLog);
					throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(sLog);
				}
			}

			return sReturnLocation;
		}

		/// <summary>
		/// Converts descriptors into update beans. A descriptor that throws is logged and skipped,
		/// and the others still go through.
		/// </summary>
		public override void PostProcess()
		{
			IsFinished();
			ArrayList updateResponse = new ArrayList();
			// In the empty case only UpdateResponse is set; Sources and SessionState are left as
			// they were.
			if (descriptors == null || descriptors.Length == 0)
			{
				session.UpdateResponse = updateResponse;
				return;
			}

			for (int i = 0; i < descriptors.Length; i++)
			{
				IsFinished();
				Beans.Update update = new Beans.Update();
				Descriptor catalogLine = descriptors[i];

				try
				{
					string localShareName;
					// Only one trailing separator is removed, so share plus Url doesn't double it.
					if (shareName.EndsWith("\\") || shareName.EndsWith("/"))
						localShareName = shareName.Substring(0, shareName.Length - 1);
					else
						localShareName = shareName;

					if(!string.IsNullOrWhiteSpace(catalogLine.ServerUrl))
					{
						update.ServerURL = catalogLine.ServerUrl;
					}
					else
					{
						// Share "E:\REPO\" and Url "\pkg1\a.xml" give "E:\REPO" + "\pkg1\" =
						// "E:\REPO\pkg1\".
						update.ServerURL = localShareName + catalogLine.Url.Substring(0, catalogLine.Url.LastIndexOf("\\") + 1);
					}
					update.FileName = catalogLine.FileName;
					update.RepositoryLocation = strRepLocation;
					update.Source = strRepLocation;
					string[] paths = catalogLine.Url.Split('\\');
					int pathLenght = paths.Length;

					// For Url "\pkg1\a.xml" the second-to-last segment is "pkg1", so the path
					// becomes TEMP_FOLDER + "pkg1\".
					update.LocalPath = TEMP_FOLDER + paths[pathLenght - 2] + "\\";
					LogUtil.Logger.Trace("Update info-> Url:" + update.ServerURL + ", File name: " + update.FileName + " ,Local path: " + update.LocalPath);
					// Only the value "NotDisplay" turns the license display off; any other value
					// leaves the bean's default.
					if(Telrevex.Util.StringUtilities.Compare("NotDisplay",catalogLine.DisplayLicense, true))
					{
						update.DisplayLicense = false;
					}
					updateResponse.Add(update);
				}
				catch (Exception e)
				{
					LogUtil.Logger.Error(e.Message.ToString());
				}
			}
			IsFinished();
			session.UpdateResponse = updateResponse;
			session.Sources.Add(strRepLocation);
			session.SessionState = Session.State.CANDIDATE;
		}

		public override void Start()
		{
			IsFinished();
			_Start();
			IsFinished();
		}

		private void _Start()
		{
			// Declared outside the try so the finally block knows whether a UNC connection was
			// attempted.
			bool isHttps = false;
            try
            {
              if (shareName.Trim() != string.Empty)
              {
					IsFinished();

					// HTTPS repositories are accepted only on machines whose SMBIOS manufacturer
					// contains "evritra", unless this is a dock firmware search. They skip the UNC
					// connect and disconnect.
					if (shareName.ToUpper().StartsWith("HTTPS"))
					{
						isHttps = true;
						string manufacturer = Device.Smbios.Manufacturer;
						// For non-dock searches, HTTPS is refused unless the SMBIOS manufacturer
						// contains the fixed substring.
						if (!bForDockFirmware && !manufacturer.ToLowerInvariant().Contains(@"evritra"))
						{
							throw new CatalogNotFoundException("Non-Evritra PC is detected: " + manufacturer);
						}
					}

					if(!isHttps)
						unc.Connect(shareName);

					// The Egather thread is not joined, so it runs at the same time as the
					// descriptor download below.
					Thread launchEgatherThread = new Thread(LaunchEgather);
					IsFinished();
					launchEgatherThread.Name = "Rendavan.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
					launchEgatherThread.Start();
					 
					IsFinished();
				
					if (isHttps)
					{
						Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.SetHttpsFileDownloaderSettings(env.HTTPSPackageBlockSize, env.HTTPSPackageRetryLimit, env.HTTPSPackageRetryWaitTime, new Rendavan.ConnectionSettings.ConnectionSettings());
					}

					string localTargetCode = env.MTM;
					if (!bForDockFirmware)
					{
						// "20XWABC" is cut to "20XW", while a 5-character MTM, or one shorter than
						// 4, is kept whole.
						if (env.MTM.Length >= 4 && env.MTM.Length != 5)//changes to support 10MQ
							localTargetCode = env.MTM.Substring(0, 4);
					}
					else
					{
						// Dock firmware searches match on the dock's machine type instead of the
						// MTM.
						localTargetCode = env.DockMachineType;
					}
					// This lookup, unlike the drive probe, filters by target code, QOS, language
					// and the command filter flag.
					descriptors = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.GetDescriptors(shareName, localTargetCode, env.QOS, env.QOSLang, "",bForDockFirmware, bIsNeedCmdFilter);
					IsFinished();
				}
				else
				{
					throw new ConnectionFailureException("An empty string was provided for the repository location, it is not possible to connect to such share");
				}

			}
            catch (DirectoryNotFoundException exDirNotExist)
            {
                throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(exDirNotExist.Message);
            }
			catch(WebException e)
			{
				if(!Rendavan.Util.Tools.IsNetworkAvailable())
				{
					throw e;
				}
				throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(e.Message);
			}
			catch(System.Exception e)
			{
				if(!Rendavan.Util.Tools.IsNetworkAvailable())
				{
					throw new WebException(e.Message);
				}
				if(e is Telrevex.FileDownloader.DownloadException)
				{
					throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(e.Message);
				}
				LogUtil.Logger.Error("An enception ocurred while getting the candidate updates list from the local repository");
				throw e;
			}
			finally
			{
				// Runs for non-HTTPS locations even if Connect failed or the location was empty.
				if(!isHttps)
					unc.Disconnect();
			}

		}

		public override string processName
		{
			get { return PROCESS_NAME; }
		}

		public override string GroupProcessName
		{
			get { return GROUP_PROCESS_NAME; }
		}

		/// <summary>
		/// Reading the property constructs the Egather singleton. Errors are only logged, so no
		/// exception escapes this thread.
		/// </summary>
		private void LaunchEgather()
		{
			LogUtil.Logger.Info("Launching Egather");
			try
			{
				// This will construct Egather singleton
				var e = EgatherManager.Egather;
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error("HelpCenterIndexRepositoryProcess: Launching Egather in LaunchEgather, ex:" + ex.Message);
			}

		}

		/// <summary>
		/// Does not interrupt a descriptor read already running; it takes effect at the next
		/// IsFinished check.
		/// </summary>
		public override void Cancel()
		{
			finished = true;
		}

		/// <summary>
		/// Checkpoint called before and after each costly step, so a cancellation turns into a
		/// UserCancelException there.
		/// </summary>
		private void IsFinished()
		{
			if (finished)
			{
				throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
			}
        }

        #endregion
        #region Main
        /// <summary>
        /// Runs the three phases in order against a new Session, then waits for a line on the
        /// console.
        /// </summary>
        public static void Main()
		{
			HelpCenterIndexRepositoryProcess indexRepositoryProcess = new HelpCenterIndexRepositoryProcess();

				
			indexRepositoryProcess.session = new Session();
			indexRepositoryProcess.PreProcess();
			indexRepositoryProcess.Start();
			indexRepositoryProcess.PostProcess();
			Console.ReadLine();
		}

        #endregion
    }


	/// <summary>
	/// Carries a message and an optional inner exception through the three standard Exception
	/// constructors.
	/// </summary>
	public class HelpCenterInvalidServerException:Exception
	{
		public HelpCenterInvalidServerException()
			: base()
		{
		}

		public HelpCenterInvalidServerException(string msg)
			: base(msg)
		{
		}

		public HelpCenterInvalidServerException(string msg, Exception inner)
			: base(msg, inner)
		{
		}
	}

}
