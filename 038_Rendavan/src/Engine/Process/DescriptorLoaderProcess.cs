/*
 * Turns each requested update's downloaded XML descriptor into a validated update and decides
 * where its installers will come from. PreProcess takes the request list from the session, Start
 * works through it, and PostProcess hands the accepted updates back to the session and resets the
 * shared connector flag. For each item, Start checks the descriptor's signature (when package
 * signatures are enforced) and its SHA-256, parses it, and lowercases file names. It then rejects
 * packages whose file checksums are 40 characters and chooses SUPPORTCENTER, LOCAL or PRELOAD.
 * Accepted updates go to the response list, the database and update history. Folders of
 * signature-rejected packages are deleted after the loop.
 */
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Rendavan.UNC_Authenticator;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.UNC_Authenticator;
using Telrevex.UNCObject;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
namespace Rendavan.Engine.Process
{
	public class DescriptorLoaderProcess : AbstractProcess
	{
		/// <summary>
		/// Set by Cancel and checked at the top of each loop pass, so cancelling takes effect
		/// between updates and ends Start with a UserCancelException.
		/// </summary>
		private bool cancel;

		private string groupProcessName = "DownloaderGroup";

		private string ProcessName = "DescriptorLoaderProcess";

		private IList updatesList;

		private IList updatesResponse;

		/// <summary>
		/// Count of updates started in Start, incremented before each one is processed; progress
		/// divides it by the request count.
		/// </summary>
		private int updateLoad;

		private const string HTTPS = "HTTPS://";

		private searchingFolderDelegate sfolderDelegate;

		public override IEvent progress
		{
			get
			{
				CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
				commonProcessEvent.GroupProcessName = GroupProcessName;
				commonProcessEvent.ProcessName = processName;
				if (updatesList != null && updateLoad != 0)
				{
					// Integer percentage of started items, for example 3 of 12 gives 3 * 100 / 12
					// = 25; updateLoad is non-zero only once the loop has begun over a non-empty
					// list.
					commonProcessEvent.Progress = updateLoad * 100 / updatesList.Count;
				}
				else
				{
					commonProcessEvent.Progress = 0;
				}
				return commonProcessEvent;
			}
		}

		public override string GroupProcessName => groupProcessName;

		public override string processName => ProcessName;

		public DescriptorLoaderProcess()
		{
		}

		public DescriptorLoaderProcess(searchingFolderDelegate sfDelegate)
		{
			sfolderDelegate = sfDelegate;
		}

		public override void PreProcess()
		{
			KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.ParsingPackagesDescriptionFiles);
			// Start iterates this list, so PreProcess must run first.
			updatesList = session.UpdateRequest;
		}

		public override void PostProcess()
		{
			session.UpdateResponse = updatesResponse;
			// Clears the shared connector flag so later work goes through direct file checks
			// unless it is set again.
			UNCAuthenticator.ConnectFromConnector = false;
		}

		public override void Start()
		{
			Update update = new Update();
			DataBase instance = DataBase.Instance;
			// The database is cleaned before the loop; each accepted update is added to it at the
			// end of its iteration.
			instance.CleanDatabase();
			updatesResponse = new ArrayList();
			string installCommand = string.Empty;
			bool installersFound = false;
			List<string> rejectedFolders = new List<string>();
			foreach (Update updates in updatesList)
			{
				if (cancel)
				{
					LogUtil.Logger.Info("The user was cancel the operation");
					throw new UserCancelException("The user was cancel the operation");
				}
				updateLoad++;
				string xmlFilePath = "";
				FileStream fileStream = null;
				StreamReader streamReader = null;
				// When an earlier step marked this descriptor's CRC as failed, the failure is
				// reported to metrics with the expected and computed values; processing still
				// continues.
				if (Telrevex.Util.EnvironmentUtilities.IsCrcFailedFile(updates.LocalPath + "\\" + updates.FileName))
				{
					string crcCompare = updates.XMLSHA256;
					string failedComputedCrc = Telrevex.Util.EnvironmentUtilities.GetFailedComputedCrc(updates.LocalPath + "\\" + updates.FileName);
					SendMetricsNotValidatedXMLCrc(updates, crcCompare, failedComputedCrc);
				}
				try
				{
					xmlFilePath = updates.LocalPath + updates.FileName;
					if (!File.Exists(xmlFilePath))
					{
						throw new Exception("Failed to validate update XML2 file because the file does not exist.");
					}
					fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
					streamReader = new StreamReader(fileStream, Encoding.UTF8);
					string xml = streamReader.ReadToEnd();
					XMLFileValidator xmlFileValidator = new XMLFileValidator();
					// PreserveWhitespace keeps the text exactly as read so the signature check
					// over OuterXml sees the signed content, and a null XmlResolver stops external
					// references from being resolved.
					System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument
					{
						PreserveWhitespace = true,
						XmlResolver = null
					};
					xmlDocument.LoadXml(xml);
					TrustStatus trustStatus = xmlFileValidator.GetTrustStatus(xmlDocument.OuterXml);
					// Any non-zero trust status rejects the package only when signature checking
					// is enabled. The streams are closed here because continue skips the later
					// Close calls and the catch block.
					if (EnvironmentManager.Instance.PackageSignature && trustStatus != 0)
					{
						LogUtil.Logger.Info(string.Format("Trust Status: {0}. Fail to validate {1}. Cannot process package because the xml file digital signature is invalid", trustStatus, xmlFilePath));
						rejectedFolders.Add(updates.LocalPath);
						if (streamReader != null)
						{
							streamReader.Close();
						}
						if (fileStream != null)
						{
							fileStream.Close();
						}
						continue;
					}
					// ReadToEnd left the stream at its end; the hash and the Update constructor
					// need to read from the start.
					fileStream.Position = 0L;
					if (updates.XMLSHA256 != null)
					{
						string sha256Hash = Telrevex.Util.CrcGenerator.GetSHA256Hash(fileStream);
						// Hex case is ignored. A mismatch is reported and thrown, so the catch
						// below logs it and the update is left out of the response.
						if (!sha256Hash.Equals(updates.XMLSHA256, StringComparison.OrdinalIgnoreCase))
						{
							if (fileStream != null)
							{
								SendMetricsNotValidatedXMLCrc(updates, updates.XMLSHA256, sha256Hash);
								fileStream.Close();
							}
							throw new Exception("Failed to validate update XML2 file due to an incorrect hash value.");
						}
					}
					update = new Update(xmlFilePath, fileStream);
					streamReader.Close();
					fileStream.Close();
					// The parsed update gets the request's location, source and hash fields, since
					// these come from the request rather than from the XML.
					update.LocalPath = updates.LocalPath;
					update.ServerURL = updates.ServerURL;
					update.RepositoryLocation = updates.RepositoryLocation;
					update.DisplayLicense = updates.DisplayLicense;
					update.XMLSHA256 = updates.XMLSHA256;
					update.Category = updates.Category;
					update.Source = updates.Source;
					if (update.Package.Files != null)
					{
						RenameFiles(update.Package.Files.Installers);
						RenameFiles(update.Package.Files.Licenses);
						RenameFiles(update.Package.Files.Readmes);
						RenameFiles(update.Package.Files.AppIcons);
						RenameFiles(update.Package.Files.Externals);
						// A package with any 40-character file checksum is skipped without an
						// exception and is not added anywhere.
						if (!checkFilesCrc(update.GetExternalFiles(), update) || !checkFilesCrc(update.GetInstallerFiles(), update))
						{
							continue;
						}
					}
					// Upper-casing makes both http and https URLs SUPPORTCENTER; every other
					// server URL is treated as a folder path.
					if (update.ServerURL.ToUpper().StartsWith("HTTP"))
					{
						update.RepositoryType = RepositoryTypes.SUPPORTCENTER;
					}
					else
					{
						if (sfolderDelegate != null)
						{
							sfolderDelegate(update.ServerURL);
						}
						// Announcements have no installers to find, so they count as LOCAL
						// directly.
						if (update.Package.Severity.Equals(SeverityType.ANNOUNCE))
						{
							update.RepositoryType = RepositoryTypes.LOCAL;
						}
						else
						{
							// installersFound stays true only if every installer file can be reached, so
							// an empty installer list ends up as LOCAL.
							installersFound = true;
							foreach (FileToDownloadBean installerFile in update.GetInstallerFiles())
							{
								string serverPath = installerFile.ServerPath;
								if (UNCAuthenticator.ConnectFromConnector)
								{
									// Keeps every segment but the last, so
									// "\\srv\share\pkg\setup.exe" splits into "", "", "srv",
									// "share", "pkg", "setup.exe" and rebuilds as
									// "\\srv\share\pkg\", the folder to connect.
									string[] pathParts = serverPath.Split(Path.DirectorySeparatorChar);
									StringBuilder stringBuilder = new StringBuilder();
									for (int i = 0; i < pathParts.Length - 1; i++)
									{
										stringBuilder.Append(pathParts[i]);
										stringBuilder.Append(Path.DirectorySeparatorChar.ToString());
									}
									string shareFolder = stringBuilder.ToString();
									Connector uncConnector = UNCAuthenticator.UNCConnector;
									uncConnector.DoEvent(UNCAction.CONNECT, shareFolder);
									// If the connector cannot open the share, the UNC
									// authenticator is tried for the same folder.
									if (!((GeneralStatus)uncConnector.Current).IsSuccess)
									{
										LogUtil.Logger.Info("Can not connect to share folder via UNCServer " + shareFolder + ", try to use UNC.");
										IUncAuthenticator uncAuthenticator = new RendavanUNCAuthenticator();
										uncAuthenticator.Connect(shareFolder);
									}
								}
								else if (!Directory.Exists(Path.GetDirectoryName(serverPath)))
								{
									// Without the connector, authentication is attempted only when
									// the installer's folder is not visible.
									LogUtil.Logger.Info("Can not open " + serverPath + ", try to use UNC.");
									IUncAuthenticator uncAuthenticator = new RendavanUNCAuthenticator();
									uncAuthenticator.Connect(Path.GetDirectoryName(serverPath));
								}
								if (UNCAuthenticator.ConnectFromConnector)
								{
									Connector uncConnector = UNCAuthenticator.UNCConnector;
									uncConnector.DoEvent(UNCAction.EXIST, serverPath);
									// The result of the connector's EXIST check decides installersFound.
									// The log line after it is written whether the check passed or
									// failed.
									installersFound = ((GeneralStatus)uncConnector.Current).IsSuccess;
									LogUtil.Logger.Info("Can not open " + serverPath + " with UNCServer.");
									if (!installersFound)
									{
										break;
									}
								}
								else
								{
									// The first missing installer marks the package as not found
									// and stops the search.
									if (!File.Exists(serverPath))
									{
										installersFound = false;
										LogUtil.Logger.Info("Can not open " + serverPath);
										break;
									}
									continue;
								}
							}
							if (installersFound)
							{
								update.RepositoryType = RepositoryTypes.LOCAL;
							}
							else
							{
								// Installers are not reachable, so the package can still count as
								// PRELOAD if its install command is present: the INF file for
								// DIRECT_INF installs, otherwise the command line.
								InstallCommands installCommands = update.GetInstallCommands;
								installCommand = string.Empty;
								if (installCommands != null)
								{
									installCommand = ((update.Package.Install.Type == InstallType.DIRECT_INF) ? installCommands.InfFile : installCommands.InstallCommand);
								}
								if (update.ServerURL.StartsWith("\\") && !Directory.Exists(update.ServerURL))
								{
									IUncAuthenticator uncAuthenticator = new RendavanUNCAuthenticator();
									uncAuthenticator.Connect(update.ServerURL);
								}
								// CmdFileExist checks relative names, so the process working
								// directory is moved to the server folder. It stays changed after
								// Start returns.
								System.Environment.CurrentDirectory = update.ServerURL;
								if (CmdFileExist(installCommand))
								{
									update.RepositoryType = RepositoryTypes.PRELOAD;
								}
								else
								{
									// Thrown into the catch below, which logs it and skips this
									// update.
									throw new Exception("Error validating the update with local path = " + update.LocalPath + "  and file name = " + update.FileName + ", the update is not LOCAL or PRELOAD.");
								}
							}
						}
					}
					update.XMLFileSize = updates.XMLFileSize;
					updatesResponse.Add(update);
					instance.Add(update);
					new UpdateHistoryManager().SaveUpdateHistory(update, "NotApplicable", "");
				}
				catch (Exception ex)
				{
					// Closes whichever stream is still open; the update is dropped from the
					// response.
					if (streamReader != null)
					{
						streamReader.Close();
					}
					if (fileStream != null)
					{
						fileStream.Close();
					}
					LogUtil.Logger.Info("Getting the file " + ex.Message);
					// Only this connection failure with this exact message stops the whole run;
					// every other error skips just the current update.
					if (ex is ConnectionFailureException && ex.Message == "Unable to access local repository")
					{
						throw ex;
					}
				}
			}
			// Signature-rejected package folders are deleted recursively once all updates have
			// been processed.
			foreach (string item in rejectedFolders)
			{
				Directory.Delete(item, true);
			}
		}

		private void SendMetricsNotValidatedXMLCrc(Update updt, string crcCompare, string actualCrc)
		{
			string failedCrcPackageName = Telrevex.Util.EnvironmentUtilities.GetFailedCrcPackageName(updt.LocalPath + "\\" + updt.FileName);
			// The metric carries both values in the text "Compared XML CRC <expected> with
			// <actual> and they do not match."
			string faultReason = "Compared XML CRC " + crcCompare + " with " + actualCrc + " and they do not match.";
			MetricCollectionSub.NotValidatedCRC("Success", "XML CRC's do not match", crcCompare, actualCrc, failedCrcPackageName, faultReason, "");
		}

		private void RenameFiles(FileList list)
		{
			if (list != null)
			{
				foreach (FileElement item in list)
				{
					// A case-sensitive comparison with the lowercased name finds any uppercase
					// letter, for example "Setup.EXE" becomes "setup.exe". A log line is written
					// for each renamed entry.
					if (string.Compare(item.Name, item.Name.ToLower(), ignoreCase: false) != 0)
					{
						item.Name = item.Name.ToLower();
						LogUtil.Logger.Info("Renaming the files: " + list.Type.ToString() + " successfully.");
					}
				}
				return;
			}
			LogUtil.Logger.Info("The list is not exist.");
		}

		private bool checkFilesCrc(IList files, Update update)
		{
			foreach (FileToDownloadBean item in files)
			{
				// A 40-character checksum has the length of a hex SHA-1 value. The first such file
				// rejects the package and records the reason in update history; any other length
				// passes.
				if (item.CRC.Length == 40)
				{
					new UpdateHistoryManager().SaveUpdateHistory(update, "NotApplicable", "Cannot process package because the file CRC checksum is not SHA-256");
					LogUtil.Logger.Info(string.Format("Fail to validate {0}. Cannot process package because the file CRC checksum is not SHA-256", item.LocalPath));
					return false;
				}
			}
			return true;
		}

		public override void Cancel()
		{
			cancel = true;
		}

		private bool CmdFileExist(string cmdLine)
		{
			char[] separator = new char[2]
			{
				' ',
				','
			};
			string[] tokens = cmdLine.Split(separator);
			// The command is split on spaces and commas. "setup /s,x.inf" checks setup, setup.exe,
			// setup.com and setup.bat, then "/s" and "x.inf" as given, all relative to the working
			// directory set in Start.
			string exeName = $"{tokens[0]}.exe";
			string comName = $"{tokens[0]}.com";
			string batName = $"{tokens[0]}.bat";
			if (System.IO.File.Exists(tokens[0]) || System.IO.File.Exists(exeName) || System.IO.File.Exists(comName) || System.IO.File.Exists(batName))
			{
				return true;
			}
			if (tokens.Length > 1)
			{
				for (int i = 1; i < tokens.Length; i++)
				{
					if (System.IO.File.Exists(tokens[i]))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
