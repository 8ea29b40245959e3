/*
 * Cleans the local package cache in one of two modes chosen at construction. In catalog mode,
 * PreProcess stores the session's requested updates per source in the device update cache. Start
 * then deletes repository folders under the session folder whose path matches no cached local
 * path. In installer mode, Start deletes installer files of cached updates that the current
 * request no longer lists for their source. PostProcess passes the request through unchanged as
 * the response.
 */
using Client.rendavan_engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Rendavan.Util;
using Telrevex.FileDownloader;
namespace Rendavan.Engine.Process
{
	internal class ObsoleteUpdateCleanUpProcess : AbstractProcess
	{
		private const string PROCESS_NAME = "ObsoleteUpdateCleanUpProcess";

		private FileCleanType executeType;

		/// <summary>
		/// Repository folders are looked for in this folder's "\Repository" subfolder.
		/// </summary>
		private static readonly string sessionFolder = EnvironmentManager.GetAppDataFolder() + "session";

		private string GROUPPROCESSNAME = "HelpCenterGroup";

		public override IEvent progress
		{
			get
			{
				CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
				commonProcessEvent.ProcessName = processName;
				commonProcessEvent.GroupProcessName = GROUPPROCESSNAME;
				return commonProcessEvent;
			}
		}

		public override string processName => PROCESS_NAME;

		public override string GroupProcessName => GROUPPROCESSNAME;

		public ObsoleteUpdateCleanUpProcess(FileCleanType type)
		{
			executeType = type;
		}

		public override void Cancel()
		{
		}

		public override void PostProcess()
		{
			// Cleanup only removes files, so the next process sees the same update list.
			session.UpdateResponse = session.UpdateRequest;
		}

		public override void PreProcess()
		{
			if (executeType == FileCleanType.RemovePackagesNotInCatalog)
			{
				CachePackagesInCatalog();
			}
		}

		/// <summary>
		/// Groups the request by source, for example sources {A, B} send A's updates to the cache
		/// under A and B's under B; a source with no updates gets an empty list.
		/// </summary>
		private void CachePackagesInCatalog()
		{
			using (HashSet<string>.Enumerator enumerator = session.Sources.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string source = enumerator.Current;
					List<Update> list = new List<Update>();
					foreach (Update item in session.UpdateRequest)
					{
						if (item.Source == source)
						{
							list.Add(item);
						}
					}
					DeviceUpdateCacheManager.Instance.UpdatebyCatalog(source, list);
				}
			}
		}

		/// <summary>
		/// Runs after PreProcess has passed the current request to the cache. Any error in the
		/// listing, such as a missing Repository folder, is swallowed and nothing is deleted.
		/// </summary>
		private void RemovePackagesNotInCatalog()
		{
			try
			{
				List<string> allUpdateLocalPaths = DeviceUpdateCacheManager.Instance.GetAllUpdateLocalPaths();
				string[] directories = Directory.GetDirectories(sessionFolder + "\\Repository");
				foreach (string repositoryFolder in directories)
				{
					bool inCatalog = false;
					foreach (string cachedPath in allUpdateLocalPaths)
					{
						// Paths are compared ignoring case. The repository folder is kept if any
						// cached local path matches it exactly, '\' and '/' (Mono's listing) alike.
						if (string.Compare(repositoryFolder.Replace('\\', '/'), cachedPath.Replace('\\', '/'), ignoreCase: true) == 0)
						{
							inCatalog = true;
						}
					}
					if (!inCatalog)
					{
						try
						{
							// A folder that cannot be deleted is logged, and the remaining folders
							// are still checked.
							Directory.Delete(repositoryFolder, recursive: true);
						}
						catch (Exception ex)
						{
							Evritra.VantageService.Utilities.LogUtil.Logger.Error("exception when removing pacakge not in catalog, folder " + repositoryFolder + ", e:" + ex.Message);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Compares by Id per source: if the cache holds ids 1, 2 and 3 for a source and the
		/// request holds 1 and 3, the installer files of 2 are deleted. Each failed file delete is
		/// logged and skipped.
		/// </summary>
		private void RemoveNotAvailablePackagesInstaller()
		{
			using (HashSet<string>.Enumerator enumerator = session.Sources.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string source = enumerator.Current;
					List<Update> list = new List<Update>();
					foreach (Update item in session.UpdateRequest)
					{
						if (item.Source == source)
						{
							list.Add(item);
						}
					}
					foreach (Update updatesByCatalog in DeviceUpdateCacheManager.Instance.GetUpdatesByCatalog(source))
					{
						if (!list.Any((Update item) => item.Id == updatesByCatalog.Id))
						{
							foreach (FileToDownloadBean installerFile in updatesByCatalog.GetInstallerFiles())
							{
								try
								{
									File.Delete(installerFile.LocalPath);
								}
								catch (Exception ex)
								{
									Evritra.VantageService.Utilities.LogUtil.Logger.Error("exception when removing pacakge package installer, package " + updatesByCatalog.Id + ", file:" + updatesByCatalog.LocalPath + installerFile.LocalPath + ", e:" + ex.Message);
								}
							}
						}
					}
				}
			}
		}

		public override void Start()
		{
			// Any other clean type does nothing in Start.
			if (executeType == FileCleanType.RemovePackagesNotInCatalog)
			{
				RemovePackagesNotInCatalog();
			}
			else if (executeType == FileCleanType.CleanPackagesInstallers)
			{
				RemoveNotAvailablePackagesInstaller();
			}
		}
	}
}
