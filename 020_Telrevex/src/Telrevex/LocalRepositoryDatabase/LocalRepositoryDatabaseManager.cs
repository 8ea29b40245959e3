/*
 * Fetches a repository's catalog and schema into a shared application-data folder, validates the
 * catalog against the schema and hands it to DatabaseProcessor. When no catalog exists, it falls
 * back to a folder scan. Copies come over HTTPS through a shared HttpsFileDownloader, or from a
 * share either directly or through the UNCAuthenticator connector. Both local copies are deleted
 * in a finally block after every call. DatabaseCustomContext supplies the equals function the
 * catalog queries call, and two static counters fed by the DatabaseProcessor event back the
 * Progress percentage.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.Helpcenter.LocalRepository;

using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;
using Evritra.VantageService.Utilities;
using Telrevex.UNC_Authenticator;
using System.Reflection;
using Telrevex.UNCObject;
using Telrevex.Util;
using Common.telrevex_util;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// XPath context that lets the catalog queries call equals() in the namespace bound to the
	/// "telrevex" prefix; variables are not supported and resolve to null.
	/// </summary>
	class DatabaseCustomContext : XsltContext
	{
        public DatabaseCustomContext() { }

        public DatabaseCustomContext(System.Xml.NameTable table) : base(table) { }
        
        /// <summary>
        /// Reports whitespace as significant and preserved for every node, and CompareDocument
        /// treats every pair of documents as equal in order.
        /// </summary>
        public override bool Whitespace
        {
            get { return true; }
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
           return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        /// <summary>
        /// Ignores the prefix used in the call. It returns an EqualsFunction when any prefix in
        /// scope maps to EqualsFunction.Namespace and the local name is equals, and null for every
        /// other function.
        /// </summary>
        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            IXsltContextFunction result = null;
            bool appropriateNSFound = false;
            // Enumerating the context yields the declared prefixes, which LookupNamespace turns
            // back into namespace URIs.
            foreach (string nameSpace in this)
            {
                if( this.LookupNamespace(nameSpace) == EqualsFunction.Namespace)
                {
                    appropriateNSFound = true;
                    break;
                }
            }
            if (appropriateNSFound && name == EqualsFunction.FunctionName)
            {
                result = new EqualsFunction();
            }
            return result;
        }

        /// <summary>
        /// Variables are not supported; a query using $name gets null here.
        /// </summary>
        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }

        // inner class
        private class EqualsFunction : IXsltContextFunction
        {
            public const string Namespace = "http://telrevex.local/";
            public const string FunctionName = "equals";

            private XPathResultType[] m_argTypes = new XPathResultType[] { XPathResultType.Any, XPathResultType.Any };

            public XPathResultType[] ArgTypes
            {
                get
                {
                    return this.m_argTypes;
                }
            }

            /// <summary>
            /// Reduces one argument to a string. A literal is used as is, a node-set contributes
            /// the string value of its first node, and anything else, such as a number or boolean,
            /// throws ArgumentException.
            /// </summary>
            private string GetStringFromInvokeArgument( Object arg )
            {
                string result = null;

                if( arg is string )
                {
                    result = (string) arg;
                }
                else if( arg is XPathNodeIterator )
                {
                    XPathNodeIterator itr = ( XPathNodeIterator ) arg;
                    if( itr.MoveNext() )
                    {
                        XPathNavigator navigator = itr.Current;
                        if( navigator != null )
                        {
                            result = navigator.ToString();
                        }
                        else
                        {
                            throw new ArgumentException("navigator is null.");
                        }
                    }
                    else
                    {
                        // An empty node-set throws, so equals(@oslang,'x') on a System element
                        // with no oslang attribute fails the whole query rather than returning
                        // false.
                        throw new ArgumentException("One of argument doesn't expand as string.");
                    } 
                }
                else
                {
                    throw new ArgumentException("Equals() only support string or node path");
                }

                if( result == null )
                {
                    throw new ArgumentException("Get string value from invoke argument is null.");
                }

                return result;
            }

            public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
            {
                // Test for correct syntax
                if(args.Length != 2)
                {
                    throw new ArgumentException("Equals() only takes two arguments");
                }

                string xpath1 = GetStringFromInvokeArgument( args[0] );
                string xpath2 = GetStringFromInvokeArgument( args[1] );

                // perform a case-insensitive comparison
                string arg0 = xpath1.ToUpper( System.Globalization.CultureInfo.InvariantCulture );
                string arg1 = xpath2.ToUpper( System.Globalization.CultureInfo.InvariantCulture );

                Boolean result = false;
                result = (arg0 == arg1);
                return result;
            }

            /// <summary>
            /// Both the minimum and maximum are two arguments, matching the length check in Invoke.
            /// </summary>
            public int Maxargs
            {
                get
                {
                    return 2;
                }
            }
            public int Minargs
            {
                get
                {
                    return 2;
                }
            }
            public XPathResultType ReturnType
            {
                get
                {
                    return System.Xml.XPath.XPathResultType.Boolean;
                }
            }
        }
    }

	/// <summary>
	/// Class Description:
	/// This class,through the static method GetDescriptors, will provide an entry point to get the descriptors for packages located
	/// in a shared folder given certain image parameters. 
	/// </summary>
	public class LocalRepositoryDatabaseManager
	{
		#region Static vars

        /// <summary>
        /// The same file names are used on the repository and in the local work folder.
        /// </summary>
        private const string DATABASE_FILE = "database.xml";
        private const string SCHEMA_FILE = "database.xsd";
        
        #endregion

        #region Constructor
        /// <summary>
        /// Local work folder under CommonApplicationData, set once by the static constructor; every
        /// call reuses and cleans the same two file paths there.
        /// </summary>
        private static string appDataFolder = "";
		static LocalRepositoryDatabaseManager()
		{
			appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\Vantage\AddinData\EvritraSystemUpdateAddin\");
		}
        #endregion

        #region tracking status
        /// <summary>
        /// These counters feed Progress. _Progress sets them from DataEvent, and they are forced to
        /// 2 of 2 after a folder scan.
        /// </summary>
        private static int totalDescriptors = 0;
		private static int currentDescriptor = 0;
		#endregion
        #region  HttpsFileDownloader

        /// <summary>
        /// Shared by all HTTPS catalog downloads; settings from SetHttpsFileDownloaderSettings stay
        /// in effect for every later call.
        /// </summary>
        static HttpsFileDownloader downloader = new HttpsFileDownloader();
        /// <summary>
        /// A failure while applying one setting is logged, and the settings after it in the block
        /// are left unapplied.
        /// </summary>
        public static void SetHttpsFileDownloaderSettings(int blockSize, int retryLimit, int retryWaitTime, IConnectionSettings settings)
        {
            try
            {
                downloader.BlockSize = blockSize;
                downloader.RetryLimit = retryLimit;
                downloader.RetryWaitTime = retryWaitTime;
                downloader.ConnectionSettingsHandler = settings;
                downloader.UserAgent = "RENDAVANWeb / 1";
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Resets the attributes of an existing file (database.xml) to Archive so that it can be replaced or deleted
        /// </summary>
        /// <param name="file">Full path to the existing file</param>
        private static void NormalizeFileAccess(string file)
        {
            try
            {
                // Replaces all attributes with Archive alone, which clears ReadOnly, Hidden and
                // System so the file can be deleted or replaced.
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    fileInfo.Attributes = FileAttributes.Archive;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Unable to modify the file: " + file + ",e:" + ex.Message);
                // if there is an error, we can go forward because the file can be new
            }
        }

        /// <summary>
        /// Errors are logged and ignored, so an undeletable old copy does not stop the call; the
        /// download that follows then meets that file.
        /// </summary>
        private static void DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    NormalizeFileAccess(file);
                    DiskUtilities.DeleteFileLongPath(file);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Unable to delete the file: " + file + ", e:" + ex.Message);
                // if there is an error, we can go forward because the file can be new
            }
        }

        public static Descriptor[] GetDescriptors( string shareName, string mtm, string os, string oslang, string agent, bool forDockFirmware, bool isNeedCmdFilter = true)
		{
			return LocalRepositoryDatabaseManager.GetDescriptors( shareName, mtm, os, oslang, agent, false, forDockFirmware, isNeedCmdFilter);
		}

        /// <summary>
        /// With the connector in use, existence is the connector's status after an IsFileExist
        /// request, and a null connector reports false; otherwise it is a plain File.Exists.
        /// </summary>
        private static bool IsFileExist(String filePath)
        {
            bool isExist = false;
            
            if (UNCAuthenticator.ConnectFromConnector)
            {
                Connector connector = UNCAuthenticator.UNCConnector;

                if (connector != null)
                {
                    connector.DoEvent(Telrevex.UNCObject.UNCAction.IsFileExist, filePath);

                    Telrevex.UNCObject.GeneralStatus Status = (Telrevex.UNCObject.GeneralStatus)connector.Current;
                    isExist = Status.IsSuccess;

                }
            }
            else
            {
                isExist = File.Exists(filePath);
            }


           LogUtil.Logger.Info("file: "+filePath+" exist: "+isExist.ToString()+"\n"+
                    "\r"+ "connectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString());
            return isExist;
        }
        /// <summary>
        /// fileName arrives as a full path, so Path.Combine with the assembly directory returns
        /// fileName itself, and the connector writes to the same place File.Copy would.
        /// </summary>
        private static void DownloadDataBaseFile(string serverPath,string fileName)
        {
            if (UNCAuthenticator.ConnectFromConnector)
            {
                FileToDownloadBean FDB = new FileToDownloadBean();
                FDB.ServerPath = serverPath;
                string executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                FDB.LocalPath = Path.Combine(executionPath, fileName);
                Connector connector = UNCAuthenticator.UNCConnector;

                if (connector != null)
                {
                    bool cancel = false;
                    connector.DoEventDownloadBean(FDB, ref cancel);

                    Telrevex.UNCObject.DownloadStatus downSatus = (Telrevex.UNCObject.DownloadStatus)connector.Current;
                }
            }
            else
            {
                // Overwrites any existing local copy.
                File.Copy(serverPath, fileName,true);
            }


            LogUtil.Logger.Info("download file:"+ serverPath +
                      "\n" + "\r" + "connectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString());
        }

        /// <summary>
        /// Deletes any previous local copy first, so a file present afterwards comes from this
        /// download. A Failed status becomes a DownloadException, which GetDescriptors passes on
        /// unwrapped.
        /// </summary>
        private static void DownloadHttpsDataBaseFile(string serverPath, string fileName)
        {

            FileToDownloadBean FDB = new FileToDownloadBean();
            try
            {
                FDB.ServerPath = serverPath;
                FDB.LocalPath = fileName;

                if (File.Exists(FDB.LocalPath))
                {
                    File.Delete(FDB.LocalPath);
                }
                LogUtil.Logger.Info("We will start downloading database.xml");
                downloader.GeneralDownload(FDB);
                if (FDB.Status == Telrevex.FileDownloader.DownloadStatus.Failed)
                {
                    throw new DownloadException("failed to download file:" + serverPath);
                }
                LogUtil.Logger.Info("download file:" + serverPath + " " + FDB.Status.ToString());
            }
            catch (System.Exception ex)
            {
                throw ex;            
            }
        }

        /// <summary>
        /// Resets progress, fetches database.xml and database.xsd into appDataFolder and validates
        /// them. It then parses the catalog, returns nothing for dock firmware, or scans the
        /// share's folders when no catalog was fetched. With bValidateLocalRepository true it only
        /// validates and returns an empty array.
        /// </summary>
        public static Descriptor[] GetDescriptors( string shareName, string mtm, string os, string oslang, string agent ,bool bValidateLocalRepository, bool forDockFirmware, bool isNeedCmdFilter)
		{   if(bValidateLocalRepository)
                LogUtil.Logger.Info("Validating the local repository structure in " + shareName);
            else
                LogUtil.Logger.Info("Received data -> ShareName: " + shareName + ", OS: " + os + ", OSLang: " + oslang + ", Agent: " + agent );

			Descriptor[] result = new Descriptor[0];
			try
			{		
				totalDescriptors = 0;
				currentDescriptor = 0;
				string databaseProcessedFile = Path.Combine(appDataFolder, DATABASE_FILE);
				string schemaFile = Path.Combine(appDataFolder, SCHEMA_FILE);
				// The HTTPS test ignores case. Trailing '/' characters are trimmed so exactly one
				// backslash separates the base from each file name.
				if (shareName.ToUpper().StartsWith("HTTPS"))
				{
					var trimmedSharename = shareName.TrimEnd('/');
					LogUtil.Logger.Info("The database.xml file was found in " + shareName );
					LogUtil.Logger.Info("Processing the data base xml file");

					DeleteFile(databaseProcessedFile); 
					DownloadHttpsDataBaseFile( trimmedSharename + @"\" + DATABASE_FILE, databaseProcessedFile);
					NormalizeFileAccess(databaseProcessedFile);

					LogUtil.Logger.Info("Processing the data base schema file");

					DeleteFile(schemaFile);
				    DownloadHttpsDataBaseFile( trimmedSharename + @"\" + SCHEMA_FILE, schemaFile);
                    NormalizeFileAccess(schemaFile);
                }
                else if (IsFileExist(shareName + @"\" + DATABASE_FILE))
				{
					LogUtil.Logger.Info("The database.xml file was found in " + shareName );
					LogUtil.Logger.Info("Processing the data base xml file");

					DeleteFile(databaseProcessedFile); 
					DownloadDataBaseFile(shareName + @"\" + DATABASE_FILE, databaseProcessedFile);
					NormalizeFileAccess(databaseProcessedFile);

					LogUtil.Logger.Info("Processing the data base schema file");

					DeleteFile(schemaFile);
                    DownloadDataBaseFile(shareName + @"\" + SCHEMA_FILE, schemaFile);
                    NormalizeFileAccess(schemaFile);
                }

				// The finally block below deletes both copies after every call, so finding them
				// here normally means they were fetched during this call.
				if ( File.Exists( databaseProcessedFile ) && File.Exists( schemaFile ) )
				{
					if( !XmlEngine.Validate( LoadFile( databaseProcessedFile ), schemaFile ) )
					{
						LogUtil.Logger.Error("The database.xml file is not valid against the database.xsd schema" );
						// This exception is not one of the rethrown types, so the general handler
						// below wraps it in another LocalRepositoryDatabaseException.
						throw new LocalRepositoryDatabaseException("Invalid XML file");
					}

					if( !bValidateLocalRepository )
					{
						// Removing before adding keeps exactly one _Progress subscription on the
						// static event across repeated calls.
						DatabaseProcessor.DataEvent -= new DatabaseEvent(_Progress);
						DatabaseProcessor.DataEvent += new DatabaseEvent(_Progress);
						result = DatabaseProcessor.getDescriptors(databaseProcessedFile, mtm, os, oslang, agent, isNeedCmdFilter);
					}
				}
				else if (forDockFirmware)
				{
					//File not found and we are checking dock firmwares. All to be done.
					LogUtil.Logger.Info("No database.xml file found. No applicable packages is available for dock in this case." );
					result = new Descriptor[0];
				}
				else
				{
					LogUtil.Logger.Info("No database.xml file found. The application will start searching folders for updates." );
					// The folder search reports no progress, so the counters are set to 2 of 2 and
					// Progress returns 100.
					totalDescriptors = 2;
					currentDescriptor = 1;
					currentDescriptor = 2;
					result = RepositoryFolderSearch.GetPackagesFromFolder(shareName);
				}				
			}
			catch( DirectoryNotFoundException ex)
			{
                // Missing folders, download failures and web errors reach the caller as they are;
                // every other exception is wrapped in LocalRepositoryDatabaseException.
                throw (ex);
            }
            catch (DownloadException ex)
            {
                throw (ex);
            }
            catch(System.Net.WebException ex)
			{
                throw (ex);

            }
            catch (Exception ex)
			{
				throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid", ex);
			}
			finally
			{
                // Runs on success and failure alike, so no catalog or schema copy is left in the
                // shared folder between calls.
                if (File.Exists(Path.Combine(appDataFolder, DATABASE_FILE)))
                {
                    DiskUtilities.DeleteFileLongPath(Path.Combine(appDataFolder, DATABASE_FILE));
                }
                if (File.Exists(Path.Combine(appDataFolder, SCHEMA_FILE)))
                {
                    DiskUtilities.DeleteFileLongPath(Path.Combine(appDataFolder, SCHEMA_FILE));
                }      
            }
			return result;
		}

		/// <summary>
		/// Reads the whole file, detecting the encoding from a byte order mark; a read error yields
		/// null, which is then what Validate receives.
		/// </summary>
		private static string LoadFile( string file )
		{
			string result = null;
			TextReader xmlStream = new StreamReader(file, true);
			try
			{
				result = xmlStream.ReadToEnd();
			}
			catch(Exception)
			{
				//Do nothing
			}
			xmlStream.Close();

			return result;
		}

		/// <summary>
		/// Returns an integer percentage truncated toward zero; for example, current 1 of total 3
		/// gives 33. It is 0 before any event and 100 once current equals total.
		/// </summary>
		public static int Progress()
		{
			if( currentDescriptor == 0 )
			{
				return 0;
			}

			if( totalDescriptors == currentDescriptor )
			{
				return 100;
			}
			else
			{
				return (((int)(((double)currentDescriptor/(double)totalDescriptors)*100.0)));
			}
		}

		/// <summary>
		/// DataEvent handler that records the counts and writes the percentage to the console.
		/// </summary>
		private static void _Progress(int total, int current)
		{
			Console.WriteLine("*******************************************************");
			totalDescriptors = total;
			currentDescriptor = current;

			Console.WriteLine("Progress: " + Progress().ToString() + " %");
		}
	}
}
