/*
 * Reads a package catalog XML file and returns one Descriptor for each Package element whose
 * status and system compatibility match the given machine type, operating system and, for older
 * catalogs, OS language. getDescriptors first inspects the root element's version and cloud
 * attributes. It then reads two registry policy values to choose between active and test packages,
 * formats one of four XPath queries, and evaluates it with a DatabaseCustomContext that supplies
 * the case-insensitive equals function. Each match is reported through the static DataEvent as a
 * total and position pair, then mapped field by field by GetDescriptor.
 */
using System;
using System.Xml.XPath;
using System.Collections;
using System.IO;
using Telrevex.Util;
using Common.telrevex_util;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Evritra.VantageService.Utilities;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// Class Description: 
	/// Reads the package descriptors from a local repository database file.
	/// This class depends on DatabaseCustomContext.
	/// </summary>
	public class DatabaseProcessor
	{
        /// <summary>
        /// Policy key under HKLM holding the LocalRepository and ContentMode values that switch
        /// getDescriptors to test packages.
        /// </summary>
        public const string strCommercialADPolicyRegistryKey = @"Software\Policies\Evritra\Commercial Vantage";

        // elements
        private const string DATABASE = "Database";
		private const string PACKAGE = "Package";
		private const string SYSTEM_COMPATIBILITY = "SystemCompatibility";
		private const string VERSION = "Version";
		private const string RELEASE_DATE = "ReleaseDate";
		private const string SIZE = "Size";
		private const string URL = "URL";
        private const string LOCAL_PATH = "LocalPath";
		private const string TRANSFER_MODE = "TransferMode";
		private const string SAVE_MODE = "Mode";
		private const string SYSTEM = "System";
		private const string FILE_NAME = "FileName";
        private const string DISPLAY_LICENSE = "DisplayLicense";


		// attributes
		private const string DESCRIPTION = "description";
		private const string NAME = "name";
		private const string MTM = "mtm";
		private const string OS = "os";
		private const string OSLANG = "oslang";

		private const string EQUALS = "=";
		private const string AND = "and";

        /// <summary>
        /// The placeholders are {0} machine type, {1} OS and, in the backward-compatible forms, {2}
        /// OS language. The values are inserted inside single quotes and compared through the
        /// custom equals function, so case does not matter.
        /// </summary>
        private const string queryCandidatePackages = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}')]]";
        private const string queryCandidatePackages_backwardCompatible = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}') and telrevex:equals(@oslang, '{2}')]]";
        private const string queryTestPackages = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}')]]";
        private const string queryTestPackages_backwardCompatible = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}') and telrevex:equals(@os, '{1}') and telrevex:equals(@oslang, '{2}')]]";

        public static Descriptor[] getDescriptors(string xmlPath, string mtm, string os, string oslang, string agent, bool isNeedCmdFilter = true)
		{
			XPathNavigator nav = null;
			ArrayList descriptors = new ArrayList(10);
			string query;
            bool hostedByEvritraCloud = false;
	
			// Passing true to StreamReader makes it detect the encoding from a byte order mark.
			XPathDocument xPathDocument = new XPathDocument(new StreamReader(xmlPath, true));
			nav = xPathDocument.CreateNavigator();

            // Catalogs are treated as old-format, which also filters on oslang, unless the root
            // version attribute parses as 301 or higher. For example, version="300" or a missing
            // attribute keeps the oslang filter.
            bool backwardCompatible = true;

            // Any failure while reading the root attributes is swallowed, leaving the defaults:
            // old-format and not cloud-hosted.
            try
            {
                XPathNodeIterator iter = nav.Select("/Database");
                if (iter.MoveNext())
                {
                    if (iter.Current.HasAttributes)
                    {
                        int version;
                        if (Int32.TryParse(iter.Current.GetAttribute("version", ""), out version) && version >= 301)
                        {
                            backwardCompatible = false;
                        }
                        // Only when this attribute matches "True" through StringUtilities.Compare
                        // are URL elements copied into descriptors as ServerUrl.
                        string hosted = iter.Current.GetAttribute("cloud", "");
                        if ((hosted != null) && StringUtilities.Compare("True", hosted, true))
                        {
                            hostedByEvritraCloud = true;
                        }
                    }
                }
            }
            catch (Exception) { }

            // Binds the "telrevex" prefix to the namespace EqualsFunction checks; without this
            // binding the queries' equals calls cannot resolve.
            DatabaseCustomContext customContext = new DatabaseCustomContext((System.Xml.NameTable)nav.NameTable);
            customContext.AddNamespace("telrevex", "http://telrevex.local/");

            bool IsContentModeTestModeEnabled = false;
            LogUtil.Logger.Info("Command Filter is needed: " + isNeedCmdFilter.ToString());
            // When isNeedCmdFilter is false the registry is not read and active packages are
            // always selected.
            if (isNeedCmdFilter)
            {
                string localRepoRegistryEntry = "LocalRepository";

                string contentModeRegistryEntry = "ContentMode";

                // check if we are in Test Content Mode

                string regKeyLocal = strCommercialADPolicyRegistryKey;

                string RepoValue = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKLM, regKeyLocal, localRepoRegistryEntry);                   
                bool IsLocalRepoSet = !string.IsNullOrEmpty(RepoValue);
                // Check the ContentMode
                int ContentModeValue = RegistryUtilities.ReadDWORD(RegistryUtilities.REGUTIL_KEYS.HKLM, regKeyLocal, contentModeRegistryEntry);                    
                bool IsContentModeSetForTest = ContentModeValue==1;

                LogUtil.Logger.Info("Local Repo is " + (IsLocalRepoSet ? "set to: " + RepoValue : "not set."));
                LogUtil.Logger.Info("Test Content Mode Policy is " + (IsContentModeSetForTest ? "set to: " + ContentModeValue.ToString() : "not set."));

                // Test mode needs both policies: a non-empty LocalRepository string and a
                // ContentMode DWORD equal to 1. Any other ContentMode value selects active
                // packages.
                IsContentModeTestModeEnabled = (IsLocalRepoSet && IsContentModeSetForTest);

                LogUtil.Logger.Info("Test Content Mode is enabled: " + IsContentModeTestModeEnabled.ToString());
            }
                
            // Example: with version 301 and test mode enabled, queryTestPackages is picked and
            // oslang is ignored.
            if (IsContentModeTestModeEnabled)
            {
                if(backwardCompatible)
                    query = string.Format(queryTestPackages_backwardCompatible, mtm, os, oslang);
                else
                    query = string.Format(queryTestPackages, mtm, os);
            }
            else
            {
                if(backwardCompatible)
                    query = string.Format(queryCandidatePackages_backwardCompatible, mtm, os, oslang);
                else
                    query = string.Format(queryCandidatePackages, mtm, os);
            }


            XPathExpression expr = nav.Compile(query);
            expr.SetContext(customContext);
            // An equals call whose argument is an absent attribute throws while the query is
            // evaluated, and the exception leaves getDescriptors.
            XPathNodeIterator iterator = nav.Select(expr);

            // Iterate on matching packages
            while (iterator.MoveNext())
            {
                // Count is the total number of matches and CurrentPosition is 1-based, so
                // listeners see (n, 1) through (n, n).
                OnDataEvent(iterator.Count, iterator.CurrentPosition);

                // GetDescriptor moves its iterator's Current down into the children; the clone
                // keeps those moves off the iterator this loop advances.
                XPathNodeIterator childIterator = iterator.Clone();
                descriptors.Add( GetDescriptor(childIterator, hostedByEvritraCloud));
            }
            // When nothing matches, the result is an empty array, not null.
            return descriptors.ToArray(typeof(Descriptor)) as Descriptor[];
		}

        /// <summary>
        /// Maps the Package element's description attribute and its direct children, matched by
        /// local name, onto a new Descriptor. Unknown children are skipped, and fields with no
        /// matching element keep whatever the new Descriptor holds.
        /// </summary>
        private static Descriptor GetDescriptor(XPathNodeIterator iterator, bool hostedByEvritraCloud)
        {
            Descriptor descriptor = new Descriptor();

            if (iterator.Current.HasAttributes)
			{
				descriptor.FileDescription = iterator.Current.GetAttribute(DESCRIPTION, "");
			}

            if (iterator.Current.MoveToFirstChild())
            {
                do
                {
                    switch (iterator.Current.LocalName)
                    {
                        case VERSION:
                            descriptor.Version = iterator.Current.Value;
                            break;
                        case RELEASE_DATE:
                            descriptor.ReleaseDate = iterator.Current.Value;
                            break;
                        case SIZE:
                            if (iterator.Current.Value != "")
                            {
                                // The value is parsed as a 64-bit number and then cast to int. An
                                // empty element gives 0, and non-numeric text throws
                                // FormatException out of getDescriptors.
                                descriptor.Size = (int)Int64.Parse(iterator.Current.Value);
                            }
                            else
                            {
                                descriptor.Size = 0;
                            }
                            break;
                        case URL:
                            // The remote URL is kept only for cloud-hosted catalogs; otherwise
                            // LocalPath, stored as Url, is the only location.
                            if( hostedByEvritraCloud )
                            {
                                descriptor.ServerUrl = iterator.Current.Value;
                            }
                            break;
                        case LOCAL_PATH:
                            descriptor.Url = iterator.Current.Value;
                            break;
                        case TRANSFER_MODE:
                            descriptor.Mode = iterator.Current.Value;
                            break;
                        // TransferMode and Mode both set Mode, so whichever comes later in the
                        // Package wins.
                        case SAVE_MODE:
                            descriptor.Mode = iterator.Current.Value;
                            break;
                        case FILE_NAME:
                            descriptor.FileName = iterator.Current.Value;
                            break;
                        case DISPLAY_LICENSE:
                                descriptor.DisplayLicense = iterator.Current.Value;
                                break;

                        default:
                            break;
                    }
                }
                while (iterator.Current.MoveToNext());               
            }
            return descriptor;
        }

		/// <summary>
		/// Raises DataEvent only when it has subscribers; handlers run synchronously inside the
		/// getDescriptors loop.
		/// </summary>
		private static void OnDataEvent(int total, int current)
		{
			if(DataEvent != null)
			{
				DataEvent(total, current);
			}
		}

		/// <summary>
		/// The event is static, so subscriptions persist across calls;
		/// LocalRepositoryDatabaseManager removes and re-adds its handler to keep a single one.
		/// </summary>
		public static event DatabaseEvent DataEvent;
	}
}
