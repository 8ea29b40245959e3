/*
 * Finds the update packages that apply to this machine. For each machine type it fetches a catalog
 * descriptor, then the catalog that descriptor points to, and turns the catalog's entries into
 * Update objects on the shared session. PreProcess checks the vendor and both server URLs. Start
 * runs the lookup on a worker thread and polls until that thread ends. PostProcess turns the
 * errors the worker stored into a thrown exception or a session error, then marks the session a
 * candidate. Errors for one machine type go into catalogGex so the other types are still
 * processed; errors outside that loop go into commonGex.
 */
namespace Rendavan.Engine.Process
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using Telrevex.FileDownloader;
    using Rendavan.Util;

    using Telrevex.ConnectionSettings;
    using Telrevex.Helpcenter.Quest;
    using Telrevex.Util;

    using Rendavan.Environment;
    using Rendavan.Sdk.Event;
    using Rendavan.FileDownloader;
    using Rendavan.ConnectionSettings;
    using Rendavan.Egather;
    using Rendavan.Beans;

    using platformenvironment = Rendavan.Environment;
    using System.Security.Cryptography;
    using Evritra.VantageService.Utilities;
    using Telrevex.Helpcenter.LocalRepository;

    using System.Net;
    using DeviceInformation = Evritra.VantageService.Utilities.DeviceInformation;
    using System.Linq;
    using Client.rendavan_accesspry;

    /// <summary>
    /// Quest process in help center group process.
    /// </summary>
    public class HelpCenterQuestProcess : AbstractProcess
    {
        /// <summary>
        /// Indicate for current OS.
        /// </summary>
        private string os = null;

        /// <summary>
        /// Indicate for current OS language.
        /// </summary>
        private string oslanguage = null;

        /// <summary>
        /// Indicate client level in platform.
        /// </summary>
        private string clientLevel = null;

        /// <summary>
        /// Indicate certificates in climate.
        /// </summary>
        private string[] certificates = null;

        /// <summary>
        /// Indicate connection settings.
        /// </summary>
        private ConnectionSettingsBean connection = null;

        /// <summary>
        /// Indicate the Thread to launch Help Center.
        /// </summary>
        private Thread launchHCP = null;

        /// <summary>
        /// Indicate the Thread to launch Egather.
        /// </summary>
        private Thread egathr = null;

        /// <summary>
        /// Indicate updates.
        /// </summary>
        private Update[] updates = null;

        /// <summary>
        /// Indicate parser for Egather.
        /// </summary>
        private EgatherParser parser = null;

        /// <summary>
        /// for general exception
        /// </summary>
        private Exception commonGex = null;

        /// <summary>
        /// for catalog level exception
        /// key - mtm, value - exception for this mtm
        /// </summary>
        private Dictionary<string, Exception> catalogGex = new Dictionary<string, Exception>();

        /// <summary>
        /// Indicate for cancel process.
        /// </summary>
        private bool isCancelled = false;

        /// <summary>
        /// Indicate for quest process name.
        /// </summary>
        private readonly string ProcessName = "HelpCenterQuestProcess";

        /// <summary>
        /// Indicate for help center group process name.
        /// </summary>
        private readonly string GROUPPROCESSNAME = "HelpCenterGroup";
        /// <summary>
        /// Label passed to the folder callback in PreProcess, followed by this process's position
        /// among the repeated processes of the group.
        /// </summary>
        private readonly string EVRITRA_HELP_CENTER = "Evritra Help Center";

        /// <summary>
        /// searching folder delegate
        /// </summary>
        private searchingFolderDelegate sfolderDelegate = null;
        /// <summary>
        /// Position and count shown in the folder callback text; both stay -1 when the
        /// parameterless constructor is used.
        /// </summary>
        private int indexRep = -1;
        private int totalReps = -1;
        /// <summary>
        /// Number of extra descriptor requests allowed per machine type after the first one; zero,
        /// the value the parameterless constructor leaves, means exactly one attempt.
        /// </summary>
        private int retryLimit;
        /// <summary>
        /// Seconds to sleep between descriptor requests for the same machine type.
        /// </summary>
        private int retryWaitTime;

        /// <summary>
        /// Settings source for the vendor, server URLs, OS name, language and machine types read
        /// throughout the lookup.
        /// </summary>
        private EnvironmentManager environment = EnvironmentManager.Instance;

        /// <summary>
        /// Sets the values for the mode the helpCenter is going to run
        /// </summary>
        /// <param name="forDockFirmware"></param>
        public HelpCenterQuestProcess(int nIndex, int nTotal, searchingFolderDelegate sfDelegate, bool forDockFirmware = false) : this()
        {
            // The flag chooses between querying only the dock machine type (true) and querying the
            // machine plus its attached docks (false); GetMtmList acts on it.
            bForDockFirmware = forDockFirmware;
            indexRep = nIndex;
            totalReps = nTotal;
            sfolderDelegate = sfDelegate;
            try
            {
                // With a limit of 2 and a wait of 10, a machine type gets at most three descriptor
                // requests: failures raise the counter to 1 and 2 with a 10 second sleep after
                // each, and the third failure raises it to 3, which exceeds the limit and ends the
                // loop after 20 seconds of waiting.
                this.retryLimit = 2;
                this.retryWaitTime = 10;
            }
            catch (Exception)
            {
                LogUtil.Logger.Error("Exception while getting retryLimit and retryWaitTime values.");
            }
        }

        /// <summary>
        /// Leaves the retry settings at zero and the folder callback null, so each descriptor gets
        /// one request and PreProcess sends no folder text.
        /// </summary>
        public HelpCenterQuestProcess() {
        }

        /// <summary>
        /// Runs the checks that must pass before any network request: the vendor must be known and
        /// both server settings must look like absolute URLs, each failure mapped to its own
        /// exception type.
        /// </summary>
        public override void PreProcess()
        {
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.SearchingForPackages);

            // The folder callback receives text such as "Evritra Help Center (1 of 3)".
            sfolderDelegate?.Invoke(string.Format("{0} ({1} of {2})",EVRITRA_HELP_CENTER, indexRep, totalReps));
            //If is Retail Machine, stop Help Center group.
            if (string.CompareOrdinal(environment.Vendor, "UNDEFINED") == 0)
            {
                // A vendor of exactly "UNDEFINED", compared ordinally, stops the whole group
                // before any server is contacted.
                throw new HelpCenterServiceDisableException("Quest is denied for non-Evritra systems.");
            }

            try
            {
                if (environment.SelectionServer.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    new Uri(environment.SelectionServer + @"/");
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new HelpCenterInvalidServerException();
            }

            try
            {
                // Same test for the package server, which SetUpdates later uses as the base of
                // package URLs; a failure here gets its own exception type so the two servers can
                // be told apart.
                if (environment.HTTPSPackageServerName.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    new Uri(environment.HTTPSPackageServerName + @"/");
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new PackageContentServerProtocolException();
            }
        }

        /// <summary>
        /// Starts the two workers, then blocks the caller by polling every 300 ms until the catalog
        /// thread finishes; the Egather thread is not waited for. All results are left in fields
        /// and on the session for PostProcess.
        /// </summary>
        public override void Start()
        {
            //Launch Egather Thread
            egathr = new Thread(this.LaunchEgather);
            egathr.Start();
            //Launch HelpCenter Thread
            launchHCP = new Thread(this.LaunchHelpCenterProcess);
            // Invariant culture on the worker keeps culture-sensitive calls such as ToLower,
            // ToUpper and Int32.Parse from varying with the user's locale.
            launchHCP.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            launchHCP.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            launchHCP.Start();

            while (launchHCP.IsAlive)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Sets the flag that is checked before each descriptor request, aborts both workers, and
        /// then always throws UserCancelException, so callers see cancellation as an exception
        /// rather than as a return.
        /// </summary>
        public override void Cancel()
        {
            isCancelled = true;
            LogUtil.Logger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");

            if (launchHCP != null)
            {
                launchHCP.Abort();
            }

            if (egathr != null)
            {
                egathr.Abort();
            }
            LogUtil.Logger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");
            throw new UserCancelException();
        }

        /// <summary>
        /// Must run after Start has returned, because it reads the errors the worker thread left in
        /// commonGex and catalogGex.
        /// </summary>
        public override void PostProcess()
        {
            if (commonGex != null)
            {
                // A general failure outranks all per-type errors and is rethrown as it is.
                throw commonGex;
            }

            foreach (KeyValuePair<string,Exception> gex in catalogGex)
            {
                LogUtil.Logger.Error("Exception in HelpCenterQuestProcess: " + gex.Key+"+" + gex.Value.Message);
            }

            // if there is only one exception, throw it
            // if multi, throw first of the exception but log all
            if (catalogGex.Count > 0)
            {
                // Every machine type failed, so the error of the first type in list order is
                // thrown; with types A and B both failing, A's exception is thrown and B's is only
                // logged above.
                if (catalogGex.Count == mtmList.Count)
                {
                    throw catalogGex[mtmList[0]];
                }

                // At least one type did not fail: the session keeps the error of the first type,
                // in list order, that has one, and processing still goes on to the candidate
                // state.
                foreach (string mtm in mtmList)
                {
                    // if we find a mtm has no exception, update session and exit
                    if (catalogGex.ContainsKey(mtm))
                    {
                        session.Gex = catalogGex[mtm];
                        break;
                    }
                }
            }

            // Reached only when nothing was thrown above, which includes the case of an empty
            // mtmList.
            session.SessionState = Session.State.CANDIDATE;
        }

        /// <summary>
        /// Machine types to query, filled by GetMtmList; PostProcess compares its count with
        /// catalogGex and uses its order to choose which error to report.
        /// </summary>
        List<string> mtmList = new List<string>();
        /// <summary>
        /// Indicate for percentage.
        /// </summary>
        private int percentage = 0;
        /// <summary>
        /// CRC flag used to confirm the balance of catalog file - InE
        /// </summary>
        private byte[] crcByteOfCatalogFile = new byte[0];
        /// <summary>
        /// Descripors for catalog file - InE
        /// </summary>
        private List<Telrevex.Helpcenter.Quest.Descriptor> descriptors = new List<Telrevex.Helpcenter.Quest.Descriptor>();

        /// <summary>
        /// Sessions temp folder - InE
        /// </summary>
        private readonly string sessionTemp =
            platformenvironment.EnvironmentManager.GetAppDataFolder() + @"session\Repository\";

        /// <summary>
        /// Set only by the full constructor; true limits GetMtmList to the dock machine type.
        /// </summary>
        private bool bForDockFirmware = false;

        /// <summary>
        /// Builds a fresh event on each read, so it reports Percentage as it is at that moment: 0
        /// until a catalog with packages has been parsed, then 100.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                return new CommonProcessEvent
                {
                    Progress = Percentage,
                    ProcessName = processName,
                    GroupProcessName = GROUPPROCESSNAME,
                };
            }
        }

        private int Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        //It is required to have 2 seperate parameters of string type to hold the crc passed
        //And the crc obtained from making a string of the byte array
        public string crcOfCatalogFile 
        {
            get 
            {
                // Decodes the UTF-16 bytes and drops trailing NUL characters, so the string
                // compared with the computed hash holds only the checksum text.
                return Encoding.Unicode.GetString(crcByteOfCatalogFile).TrimEnd('\0');
            }
            set
            {
                // A null value clears the byte array, which is how a failed parse in
                // GetCatalogFileLocation discards the checksum.
                if (value != null)
                    crcByteOfCatalogFile = Encoding.Unicode.GetBytes(value);
                else
                    crcByteOfCatalogFile = null;
            }
        }

        public override string processName
        {
            get
            {
                return ProcessName;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }

        /// <summary>
        /// Body of the worker thread started by Start; it leaves its results on the session and in
        /// descriptors, and its errors in catalogGex and commonGex for PostProcess.
        /// </summary>
        private void LaunchHelpCenterProcess()
        {
            try
            {
                LogUtil.Logger.Info("Launching HelpCenter");

                // Machine types must be known and the OS token set before any descriptor file name
                // can be built.
                GetMtmList();
                GetQuestOS();

                // Each machine type is handled on its own: its descriptor is fetched with retries,
                // its catalog is downloaded and parsed, and any error is recorded against that
                // type only.
                foreach (string mtm in mtmList)
                {
                    // A fresh CatalogInfo per type keeps one type's URLs and paths from leaking
                    // into the next.
                    CatalogInfo catalogInfo = new CatalogInfo();
                    int retryCount = 0;
                    bool descriptorFound = false;
                    try
                    {
                        do
                        {
                            bool needTryAgain = false;
                            // Removing the previous attempt's entry means that only the error of
                            // the last attempt survives for this type.
                            if (catalogGex.ContainsKey(mtm))
                            {
                                catalogGex.Remove(mtm);
                            }

                            descriptorFound = GetAndParseCatalogDescriptorFile(ref needTryAgain, ref catalogInfo, mtm);
                            // Stop on success, or on a failure that retrying would not change,
                            // such as 403, 404 or 410 or a request with no response.
                            if (descriptorFound || !needTryAgain)
                                break;

                            //We did a retry when we didn't get the desc file.
                            if(++retryCount > retryLimit)
                                break;

                            // The logged attempt number starts at 0, one less than the counter
                            // that was just incremented.
                            LogUtil.Logger.Info("GetAndParseCatalogDescriptorFile - Failed request in attempt #" + (retryCount - 1) + ", wait for " + retryWaitTime.ToString() + " seconds.");
                            //Retry on failures.
                            System.Threading.Thread.Sleep(retryWaitTime * 1000);
                        }
                        while (retryCount <= retryLimit);
                            

                        // A type whose descriptor never arrived is skipped here; its error, if one
                        // was raised, is already in catalogGex.
                        if (!descriptorFound)
                        {
                            continue;
                        }


                        //Download the catalog file
                        DownloadCatalogFile(catalogInfo);
                        //Parse the catalog file
                        GetDescriptors(oslanguage, catalogInfo);

                        //Add HTTPS source.
                        session.Sources.Add(catalogInfo.UrlOfCatalogFile);
                    }
                    catch (Exception gex)
                    {
                        // Anything thrown for this type is recorded once and the loop moves on.
                        // This includes cancellation, network-disabled and proxy errors from the
                        // descriptor request, and download, checksum and parse errors from the
                        // catalog.
                        LogUtil.Logger.Error(string.Format("Parse catalog file error in mtm: {0} with exception: {1}", mtm, gex));
                        if (!catalogGex.ContainsKey(mtm))
                        {
                            catalogGex.Add(mtm, gex);
                        }
                    }
                }//End of foreach(string mtm in mtmList)

                // UpdateResponse is replaced with a new list even when no packages were found, so
                // a response left from earlier is never kept.
                session.UpdateResponse = new ArrayList();

                if (descriptors != null && descriptors.Count > 0)
                {
                    // All collected descriptors are converted in one pass, after every machine
                    // type has been processed.
                    SetUpdates(descriptors);

                    foreach (Update update in updates)
                    {
                        session.UpdateResponse.Add(update);
                    }
                }
            }
            catch (CatalogNotFoundException cnfe)
            {
                // A missing catalog is reported only on machines whose SMBIOS manufacturer is not
                // Evritra. On Evritra machines it is swallowed, and the session ends with
                // whatever updates were found.
                if (!DeviceInformation.Device.Smbios.Manufacturer.ToLowerInvariant().Contains("evritra"))
                {
                    // Inside this method such an exception can only come from GetMtmList, because
                    // the loop's own catch records the ones thrown for each type.
                    commonGex = new CatalogNotFoundException(cnfe.Message);
                }
            }
            catch (Exception gex)
            {
                // Any other failure outside the per-type loop, including one from SetUpdates,
                // reaches PostProcess as a DownloadException carrying the original message.
                LogUtil.Logger.Error("An error ocurred while contacting the help center" + gex.Message);
                commonGex = new DownloadException(gex.Message);
            }
        }

        /// <summary>
        /// Runs on its own thread and only stores EgatherManager.Egather in parser; a failure is
        /// logged and ends the thread without affecting the catalog lookup.
        /// </summary>
        private void LaunchEgather()
        {
            LogUtil.Logger.Info("Launching Egather");
            try
            {  //Egather just for Master.
                parser = EgatherManager.Egather;
            }
            catch (Exception ge)
            {
                LogUtil.Logger.Error("HelpCenterQuestProcess: Launching Egather in LaunchEgather, ex:" + ge.Message);
                return;
            }
        }

        //This function gets the catalog descriptor file, downloads using Get and parses it
        //Fills the catalogFile and crcOfCatalogFile in SIGBean.
        //When return true it indicates that the processing of the zip request is Done else the processing should be attempted again
        private bool GetAndParseCatalogDescriptorFile(ref bool needTryAgain, ref CatalogInfo catalogInfo, string mtm)
        {
            // For example, mtm "20XW" with os "Win10" yields "20XW_Win10_DESC.xml", which is
            // requested from the root of the selection server.
            string catalogDescriptorFileName = GetCatalogDescriptorFileName(mtm, os);
            bool retStatus = false;
            // Reset on entry; only the WebException branch below can set it to true.
            needTryAgain = false;
 
            Uri catalogDescriptorUri = new Uri(environment.SelectionServer + @"/" + catalogDescriptorFileName);
            catalogInfo.UrlOfCatalogDescritorFile = catalogDescriptorUri.ToString();
            // The descriptor is read straight from the response stream; this method only records
            // the local path and never writes a file there.
            catalogInfo.LocalCatalogDescritorFile = Path.Combine(Rendavan.Environment.EnvironmentManager.GetAppDataFolder(), "session\\" + catalogDescriptorFileName);

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            bool socksProxy = false;
            Stream catalogDescritorFileStream = null;

            try
            {
                SecurityProtocolUtil.SetSecurityProtocol();
                
                httpWebRequest = (HttpWebRequest)WebRequest.Create(catalogInfo.UrlOfCatalogDescritorFile);
                Rendavan.ConnectionSettings.ConnectionSettings conn_set = new Rendavan.ConnectionSettings.ConnectionSettings();
                // Connection settings are looked up for this URL, so the proxy used here can
                // differ from that of other requests.
                ConnectionSettingsBean connBean = conn_set.GetConnectionForURL(catalogInfo.UrlOfCatalogDescritorFile);
                WebProxy webProxy = GetProxy(connBean);

                if (webProxy != null)
                {
                    // Only an automatic connection can reach this branch with a proxy, since
                    // GetProxy returns null for IE; any other proxy type sets socksProxy and leads
                    // to the exception below.
                    if (connBean.ConnectionType == CONNECTION_TYPE.AUTOMATIC || connBean.ConnectionType == CONNECTION_TYPE.IE)
                    {
                        httpWebRequest.Proxy = webProxy;
                    }
                    else
                    {
                        socksProxy = true;
                    }
                }
                else
                {
                    // GetProxy returns null for the IE and direct types, so those also reach
                    // this branch and sends the request without a proxy.
                    httpWebRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                }

                // Last cancellation point before the blocking request is sent.
                if (isCancelled)
                {
                    LogUtil.Logger.Info("Cancelled when getting catalog");
                    throw new UserCancelException("Cancelled when getting catalog");
                }

                /* get the catalog file */
                if (socksProxy == false)
                {
                    httpWebRequest.AllowAutoRedirect = true;
                    httpWebRequest.Method = "GET";

                    // The user agent comes from environment.HTTPCustomHeader.
                    httpWebRequest.UserAgent = environment.HTTPCustomHeader;

                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    if (httpWebResponse != null)
                    {
                        catalogDescritorFileStream = httpWebResponse.GetResponseStream();
                    }
                    else
                    {
                        throw new Exception("The HttpWebResponse for catalog descriptor file is null.");
                    }
                }
                else
                {
                    // This is a plain Exception rather than a WebException, so it skips the retry
                    // logic and is recorded by the caller's per-type catch.
                    throw new Exception("Socks proxy not supported.");
                }

                try
                {
                    if (catalogDescritorFileStream != null)
                    {
                        // A descriptor that parses but has no location element, or whose checksum
                        // was rejected, ends as CatalogDescNotFoundException.
                        if (!GetCatalogFileLocation(catalogDescritorFileStream, ref catalogInfo))
                        {
                            LogUtil.Logger.Error("failed to GetCatalogFileLocation");
                            throw new CatalogDescNotFoundException("Parse catalog descritor file failed!");
                        }
                        retStatus = true;
                    }
                }
                catch (XmlException)
                {
                    // A response that cannot be read as XML, for example an empty body, is
                    // reported as an empty descriptor.
                    LogUtil.Logger.Error("Catalog descriptor exists but empty");                                       
                    throw new CatalogDescEmptyException("Catalog descriptor exists but empty!");
                }
            }
            catch (WebException we)
            {
                LogUtil.Logger.Error("Failed to get catalog descriptor file:" + we.Message);
                // With no network connection the failure is rethrown instead of recorded, and no
                // retry is requested.
                if (!Tools.IsNetworkAvailable())
                {
                    LogUtil.Logger.Error("Seems it is disconnected from network.");
                    throw new HelpCenterServiceDisableException(we.Message);
                }
                else
                {
                    HttpWebResponse response = (HttpWebResponse)we.Response;
                    // When the request produced no response, for example after a timeout or a
                    // failed name lookup, the status stays Unused and needTryAgain stays false, so
                    // the caller does not retry.
                    HttpStatusCode statusCode = HttpStatusCode.Unused;
                    if (response != null)
                    {
                        statusCode = response.StatusCode;
                        switch (statusCode)
                        {
                            // Success codes that still arrive as a WebException are handled like
                            // 403, 404 and 410: no retry.
                            case HttpStatusCode.OK:
                            case HttpStatusCode.Created:
                            case HttpStatusCode.NoContent:
                            case HttpStatusCode.ResetContent:
                            case HttpStatusCode.PartialContent:

                            //In case of 403 or 404 no retry required for the specific machine type update, continue with other device updates
                            case HttpStatusCode.Forbidden:
                            case HttpStatusCode.NotFound:
                            case HttpStatusCode.Gone:
                                needTryAgain = false;
                                break;

                            // Any other status, such as 500 or 503, asks the caller to try again.
                            default:
                                //For all the other Http responses retry the request
                                needTryAgain = true;
                                break;
                        }
                        response.Close();
                    }

                    LogUtil.Logger.Error("failed to download catalog descriptor file");                    
                    // The error is stored, not thrown, and false is returned, so the caller
                    // decides whether to retry; the caller clears this entry before the next
                    // attempt.
                    if (!catalogGex.ContainsKey(mtm))
                    {
                        catalogGex.Add(mtm, new CatalogDescNotFoundException(we.Message));
                    }
                }
            }
            finally
            {
                // Response and stream are closed on every path, including the rethrown exceptions
                // above.
                if (httpWebResponse != null)
                    httpWebResponse.Close();

                if (catalogDescritorFileStream != null)
                    catalogDescritorFileStream.Close();
                catalogDescritorFileStream = null;
            }
            return retStatus;
        }

        /// <summary>
        /// Builds the proxy for the configured connection. It returns null for IE and direct
        /// connections and throws ConnectException when a proxy type lacks a host, or needs
        /// authentication without a user.
        /// </summary>
        private WebProxy GetProxy(ConnectionSettingsBean connBean)
        {
            WebProxy webProxy = null;
            NetworkCredential networkCredential = null;
            // IE and direct connections get no explicit proxy, and the caller then sends the
            // request with an empty proxy.
            if (connBean.ConnectionType == CONNECTION_TYPE.IE || connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
            {
                return null;
            }

            if (connBean.HostAddress != null)
            {
                // A port of 0 means that no port was configured, so the host-only WebProxy
                // constructor is used.
                if (connBean.HostPort != 0)
                    webProxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
                else
                    webProxy = new WebProxy(connBean.HostAddress);

                // With authentication required, the password is optional but the user name is not.
                if (connBean.NeedsAuthentication)
                {
                    if (connBean.User != null)
                    {

                        if (connBean.Password != null)
                        {
                            networkCredential = connBean.NetworkCredential(connBean.User, connBean.Password);
                        }
                        else
                        {
                            networkCredential = connBean.NetworkCredential(connBean.User);
                        }
                        webProxy.Credentials = networkCredential;
                    }
                    else
                    {
                        throw new ConnectException("Authentication required but not User was provided");
                    }
                }
            }
            else
            {
                throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
            }
            return webProxy;
        }

        //This function takes the information in the CatalogFileInfo object to construct the full
        //file name and most importantly finishes the downloading. When return true it indicates
        //the successful downloading. When return false or a HelpCenterException is thrown
        //from the end of FileDownloader it indicates a failure downloading
        private bool DownloadCatalogFile(CatalogInfo catalogInfo)
        {
            //check whether file has been downloaded.
            if (System.IO.File.Exists(catalogInfo.LocalCatalogFile))
            {
                // A catalog left from an earlier run is reused only if its SHA-256 hash matches
                // the descriptor's checksum, compared case-insensitively; otherwise the download
                // below runs.
                SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                string sha256hash = CrcGenerator.GetSHA256Hash(catalogInfo.LocalCatalogFile);
                LogUtil.Logger.Info("DownloadCatalogFile " + catalogInfo.LocalCatalogDescritorFile + sha256hash + "\n" + crcOfCatalogFile);
                if (string.Compare(sha256hash, crcOfCatalogFile, true) == 0)
                {
                    SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                    return true;
                }
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            }

            FileToDownloadBean fileBean = new FileToDownloadBean();
            fileBean.ServerPath = catalogInfo.UrlOfCatalogFile;
            fileBean.LocalPath = catalogInfo.LocalCatalogFile;

            GeneralDownloader generalDownloader = new GeneralDownloader();
            // A download whose status is UserCancel counts as a failure even when Download
            // returned true.
            if (generalDownloader.Download(fileBean) == false || fileBean.Status == DownloadStatus.UserCancel)
            {
                LogUtil.Logger.Error("failed to download catalog file, fileBean.Status:" + fileBean.Status);
                throw new CatalogNotFoundException(generalDownloader.ExceptionMessage);
            }

            SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            // The fresh file must match the checksum too, so the method returns true or throws,
            // and never returns false.
            if (string.Compare(CrcGenerator.GetSHA256Hash(catalogInfo.LocalCatalogFile), crcOfCatalogFile, true) == 0)
            {
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                return true;
            }
            SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            // The key is protected again before the mismatch is thrown, keeping the rule that it
            // stays protected between uses.
            throw new CatalogErrorException("CRC Match Failed");
        }

        ///<summary>
        ///GetMtmList.
        ///</summary>
        private void GetMtmList()
        {
            // Dock firmware mode queries only the dock machine type and skips the manufacturer
            // check.
            if (bForDockFirmware)
            {
                mtmList.Add(environment.DockMachineType);
                return;
            }

            // The machine's own type is queried only when the SMBIOS manufacturer contains the
            // vendor name, in any letter case.
            string manufacturer = DeviceInformation.Device.Smbios.Manufacturer;
            if (manufacturer.ToLowerInvariant().Contains("evritra"))
            {
                mtmList.Add(environment.MTM);
            }

            // Every non-empty attached dock type is added as well; duplicates are not removed.
            DockManagement.DockMTList.ForEach(dockMT =>
            {
                if (!string.IsNullOrEmpty(dockMT))
                {
                    mtmList.Add(dockMT);
                }
            });

            //if no mtm, non-evritra system, throw exception
            if (mtmList.Count == 0)
            {
                // On a Evritra machine an empty list throws nothing, so the loop simply finds no
                // updates.
                if(!manufacturer.ToLowerInvariant().Contains("evritra"))
                    throw new CatalogNotFoundException("Non-Evritra PC is detected: " + manufacturer);
            }
        }

        /// <summary>
        /// Get Quest OS variable.
        /// </summary>
        private void GetQuestOS()
        {
            // Maps the display name of the OS to the token used in descriptor file names; a value
            // not listed gives "Undefined", which still goes into the file name.
            switch (environment.QOS)
            {
                case "Windows XP":
                    {
                        os = "WinXP";
                        break;
                    }
                case "Windows Vista":
                    {
                        os = "WinVista";
                        break;
                    }
                case "Windows 7":
                    {
                        os = "Win7";
                        break;
                    }
                case "Windows 8":
                    {
                        os = "Win8";
                        break;
                    }
                case "Windows 10":
                    {
                        os = "Win10";
                        break;
                    }
                case "Windows 11":
                    {
                        os = "Win11";
                        break;
                    }
                default:
                    {
                        os = "Undefined";
                        break;
                    }
            }

            // The language is later matched against each package's oslangs entries in
            // GetDescriptors.
            oslanguage = environment.QOSLang;

            clientLevel = environment.ClientLevel;

            certificates = environment.Domains;
        }

        #region Catalog
        /// <summary>
        /// This function comibines different strings in order to get down the catalog descriptor file name.
        /// </summary>
        private string GetCatalogDescriptorFileName(string mtm, string questOS)
        {
            // Length 5 is tested before trimming, so a five-character type is kept whole, while
            // other types with four or more characters after trimming are cut to four: "20XWCTO1"
            // gives "20XW_Win10_DESC.xml". Shorter types are used as they are, and null yields an
            // empty name, so the request goes to the server root.
            if (mtm != null)
            {
                if (mtm.Length == 5)
                {
                    return string.Format("{0}_{1}_DESC.xml", mtm.Trim(), questOS);
                }
                else if (mtm.Trim().Length >= 4)
                {
                    return string.Format("{0}_{1}_DESC.xml", mtm.Trim().Substring(0, 4), questOS);
                }
                else
                {
                    return string.Format("{0}_{1}_DESC.xml", mtm.Trim(), questOS);
                }
            }
            else
            {
                return string.Empty ;
            }
        }

        /// <summary>
        /// This function parse the input catalogDescritorFile to extract
        /// the location of the catalog file.
        /// </summary>
        /// <param name="catalogDescritorFile">catalog descriptor file stream</param>
        /// <param name="catalogInfo">receives the url and local path of the catalog file</param>
        /// <returns>true if succeed, else false</returns>
        private bool GetCatalogFileLocation(Stream catalogDescritorFile,  ref CatalogInfo catalogInfo)
        {
            try
            {
                string catalogFileString = null;
      
                // Loading the whole descriptor into an XPathDocument lets the response stream be
                // closed at once.
                XPathDocument doc = new XPathDocument(catalogDescritorFile);
                catalogDescritorFile.Close();
            
                XPathNavigator nav = doc.CreateNavigator();
                // Only direct child elements of the root are scanned; a later location or checksum
                // element replaces an earlier one.
                if (nav.MoveToFirstChild())
                {
                    XPathNodeIterator it = nav.SelectChildren(XPathNodeType.Element);
                    while (it.MoveNext())
                    {
                        if (it.Current.Name.Equals("location", StringComparison.Ordinal))
                        {
                            catalogFileString = it.Current.Value.Trim();
                        }
                        else if (it.Current.Name.Equals("checksum", StringComparison.Ordinal))
                        {
                            // Setting the property stores UTF-16 bytes, which are protected
                            // straight away.
                            crcOfCatalogFile = it.Current.Value.Trim();
                            SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                            // A 40-character hex digest has the length of SHA-1, not SHA-256 (64
                            // characters); the plain Exception thrown here is caught below and
                            // makes the method return false.
                            if (crcOfCatalogFile.Length == 40)
                            {
                                throw new Exception("Cannot process catalog file because the file CRC checksum is not SHA-256");
                            }
                        }
                    }
                }

                // Without a location element there is nothing to download, so the caller treats
                // this as a missing descriptor.
                if(catalogFileString == null)
                {
                    //validate catalogFileString
                    return false;
                }

                // A string with the scheme delimiter is treated as an absolute URI; anything else
                // is a path relative to the selection server.
                if (catalogFileString.IndexOf(Uri.SchemeDelimiter) > -1)
                {
                    //if the c/l file is located in another server
                    catalogFileString = SecurePathSanitizer.SanitizeUri(catalogFileString);
                    Uri uri = new Uri(catalogFileString);
                    // in order to get the kr repository to work we are modifying
                    // the catalog.xml to contain the complete path to the catalogs
                    // now we need to find out if the link is a url or a file path
                    // this is all done in the project which generates the registry.xml
                    if (uri.Scheme == Uri.UriSchemeFile)
                    {

                        string tempFileName = StripFileScheme(catalogFileString);
                        string strFileName = Path.GetFileName(tempFileName.Replace(@"/", @"\"));

                        catalogInfo.UrlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + @"/"), tempFileName).ToString();

                        catalogInfo.LocalCatalogFile = Path.Combine(Rendavan.Environment.EnvironmentManager.GetAppDataFolder(), "session\\" + SecurePathSanitizer.SanitizeLocalPath(strFileName));
                    }
                    else
                    {
                        // Any other absolute URI is downloaded as given; only its last segment
                        // names the local copy.
                        catalogInfo.UrlOfCatalogFile = catalogFileString;
                        catalogInfo.LocalCatalogFile = Path.Combine(Rendavan.Environment.EnvironmentManager.GetAppDataFolder(), "session\\" + SecurePathSanitizer.SanitizeLocalPath(Path.GetFileName(catalogFileString)));
                    }
                }
                else
                {
                    //remove leading '/' before merging uri
                    if (catalogFileString.StartsWith("/"))
                        catalogFileString = catalogFileString.TrimStart('/');

                    //if the c/l file is located in the same server as its descriptor file
                    catalogInfo.UrlOfCatalogFile = SecurePathSanitizer.SanitizeUri(new Uri(new Uri(environment.SelectionServer + @"/"), catalogFileString).ToString());
                    catalogInfo.LocalCatalogFile = Path.Combine(Rendavan.Environment.EnvironmentManager.GetAppDataFolder(), "session\\" + SecurePathSanitizer.SanitizeLocalPath(Path.GetFileName(catalogFileString)));
                }

                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Catalog file server path = {0}, local path = {1}, CRC = {2}", catalogInfo.UrlOfCatalogFile, catalogInfo.LocalCatalogFile, crcOfCatalogFile));

                return true;
            }//ebd of try
            catch (Exception e)
            {
                // XML errors go back to the caller, which reports an empty descriptor, and
                // argument errors from the URI or path helpers become
                // CatalogDescNotFoundException. Any other error clears the catalog paths and
                // checksum and returns false.
                if (e is XmlException)
                    throw e;
                else if (e is ArgumentException)
                    throw new CatalogDescNotFoundException("The catalog location is corrupted.");
                
                catalogInfo.LocalCatalogFile = null;
                catalogInfo.UrlOfCatalogFile = null;
                crcOfCatalogFile = null;
                LogUtil.Logger.Error("Failed to parse the Catalog Descriptor file." + e.Message);
                return false;
            }
        }
		

        /// <summary>
        /// Parse xml file to get descriptors
        /// </summary>
        /// <param name="osLang"></param>
        private void GetDescriptors(string osLang, CatalogInfo catalogInfo)
        {
            // Needs the local copy written by DownloadCatalogFile, and the checksum set by
            // GetCatalogFileLocation.
            if (catalogInfo.LocalCatalogFile == null || !File.Exists(catalogInfo.LocalCatalogFile))
            {
                throw new CatalogNotFoundException("localCatalogFile doesn't exist");
            }

            Stream catalogFile = new FileStream(catalogInfo.LocalCatalogFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            // The file is hashed again from the open stream, so a copy that changed after
            // DownloadCatalogFile is still caught.
            if (string.Compare(CrcGenerator.GetSHA256Hash(catalogFile), crcOfCatalogFile, true) != 0)
            {
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                if (catalogFile != null)
                {
                    catalogFile.Close();
                }
                throw new CatalogErrorException("Failed to download Catalog file.");
            }
            SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            // Hashing read the stream to its end, so it is rewound before the XML is loaded.
            catalogFile.Position = 0;
            try
            {
                XPathDocument doc = new XPathDocument(catalogFile);
                catalogFile.Close();
                XPathNavigator navOfRoot = doc.CreateNavigator();
                navOfRoot.MoveToFirstChild();  // now the root of catalog file
                XPathNavigator attrnav = navOfRoot.Clone();
                attrnav.MoveToFirstAttribute();
                // The first attribute of the root element is taken as the package count; a count
                // of 0 returns early without setting Percentage to 100.
                int packagenum = Int32.Parse(attrnav.Value);
                LogUtil.Logger.Info("Package count: " + packagenum.ToString());
                if (packagenum == 0)
                {
                    return;
                }

                // If the root has no following sibling, MoveToNext leaves the navigator on the
                // root, so the next call moves to its first child, the first pack.
                navOfRoot.MoveToNext();// the head of first pack
                navOfRoot.MoveToFirstChild(); // now the first pack

                do //move to one pack by one pack
                {
                    // Each pack is read through a clone so navOfRoot stays on the pack for the
                    // MoveToNext that advances the loop; a continue also passes through that
                    // advance.
                    XPathNavigator navOfPack = navOfRoot.Clone();
                    Descriptor d = new Descriptor();
                    // A Signature element marks the end of the packs, and nothing after it is
                    // read.
                    if (navOfPack.Name == "Signature")
                    {
                        //navOfPack points to the last one;
                        break;
                    }

                    navOfPack.MoveToFirstChild();// shift to category node
                    // The children must appear in the order location, category, oslangs, checksum;
                    // any other order fails the whole catalog.
                    if (navOfPack.Name != "location")
                    {
                        throw new CatalogErrorException();
                    }
                    d.Url = navOfPack.Value.Trim();
                    if (d.Url.ToLower().StartsWith("http") && !d.Url.ToLower().StartsWith("https"))
                    {
                        d.Url = "https" + d.Url.Substring(d.Url.ToLower().IndexOf("http") + 4);
                    }

                    navOfPack.MoveToNext();// shift to category node for details
                    if (navOfPack.Name != "category")
                    {
                        throw new CatalogErrorException();
                    }
                    d.Category = navOfPack.Value;

                    navOfPack.MoveToNext();
                    if (navOfPack.Name != "oslangs")
                    {
                        throw new CatalogErrorException();
                    }

                    // A pack with an empty oslangs element applies to every language; otherwise
                    // one entry must match osLang case-insensitively, with an entry of "JA" also
                    // accepted for a language of "JP".
                    if (navOfPack.HasChildren)
                    {
                        bool bMatch = false;
                        if (navOfPack.MoveToFirstChild())
                        {
                            do
                            {
                                if ((string.Compare(navOfPack.Value.Trim(), osLang, true) == 0)
                                    || ((navOfPack.Value.Trim().ToUpper() == "JA") && (osLang.ToUpper() == "JP")))//MHJD-6MEHES  JP's title is JA
                                {
                                    bMatch = true;
                                    navOfPack.MoveToParent();
                                    break;
                                }
                            } while (navOfPack.MoveToNext());
                        }
                        // The continue skips the checksum and goes straight to the next pack.
                        if (!bMatch)
                        {
                            /* current OS lang is not required */
                            continue;
                        }
                    }

                    navOfPack.MoveToNext();
                    if (navOfPack.Name != "checksum")
                    {
                        throw new CatalogErrorException();
                    }
                    // Packages whose checksum has the 40-character SHA-1 length are skipped and
                    // logged, not treated as errors.
                    if (navOfPack.Value.Trim().Length == 40)
                    {

                        LogUtil.Logger.Info(string.Format("Cannot process {0} because the package CRC checksum is not SHA-256", d.Url));
                        continue;
                    }
                    else
                    {
                        d.SHA256 = navOfPack.Value.Trim();
                    }

                    //Update default value because it has been moved to packages.xml
                    d.FileName = "PlaceHolder";
                    // Fixed values fill the descriptor's other fields; SetUpdates copies only Size
                    // from them, along with Url, Category, SHA256 and Source.
                    d.FileDescription = "PlaceHolder";
                    d.Version = "1.0.0.0";
                    d.ReleaseDate = "2011-1-1";
                    d.Size = 4096;
                    d.Mode = "ASCII";

                    //add the source.
                    d.Source = catalogInfo.UrlOfCatalogFile;

                    // Packages from every machine type's catalog go into the same list, and
                    // duplicates across catalogs are kept.
                    descriptors.Add(d);

                } while (navOfRoot.MoveToNext());

            }//end of try
            catch (Exception e)
            {
                // Any parsing error, including a missing element or a count that is not a number,
                // becomes a CatalogErrorException without the original message, which is only
                // logged.
                if (catalogFile != null)
                {
                    catalogFile.Close();
                }
                LogUtil.Logger.Error("Parse catalog file error: " + e.Message);
                throw new CatalogErrorException();
            }

            Percentage = 100;
            LogUtil.Logger.Info("Finish Processing the catalog file.");
        }

        private static string StripFileScheme(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring("file:".Length);
            }
            return url.TrimStart('/');
        }

        /// <summary>
        /// Converts each descriptor into an Update with a server folder URL, a file name and a
        /// local repository folder; the path rules depend on whether the descriptor URL is a file
        /// URI, another absolute URI or a relative path.
        /// </summary>
        private void SetUpdates(List<Descriptor> list)
        {
            
			// One Update per descriptor, in the same order; an entry whose paths cannot be built
			// still gets placeholder values, so the array has no gaps.
			updates = new Update[list.Count];

            string serverURL = environment.HTTPSPackageServerName;
            string savelocation = string.Empty;

            for (int i = 0; i < list.Count; i++)
            {
                Update update = new Update();
                Descriptor d = list[i];
                string urlpath;

                try
                {
                    if (d.Url.IndexOf(Uri.SchemeDelimiter) > -1)
                    {
                        Uri uri = new Uri(d.Url);
                        if (uri.Scheme == Uri.UriSchemeFile)
                        {
                            // File URIs are mapped onto the package server: the scheme is stripped
                            // and the remaining path is joined to HTTPSPackageServerName.
                            urlpath = sessionTemp + StripFileScheme(d.Url).Replace(@"/", @"\");
                            update.FileName = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                            //It is required to remove the _2_ which gets added at the end of folder name i.e.
                            //DRIVER1_2_ will be changed to DRIVER1
                            savelocation = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                            savelocation = savelocation.Replace("_2_.xml", "");
                            savelocation = Rendavan.Environment.EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + savelocation + @"\";
                            // When the file name is only "_2_.xml", the name part becomes empty
                            // and the path would end in two backslashes; this collapses them.
                            savelocation = savelocation.Replace(@"\\", @"\");//involved _2_
                            update.LocalPath = savelocation;
                            // The server URL keeps everything up to and including the last slash,
                            // that is, the package's folder on the package server.
                            string combinedPath = new Uri(new Uri(serverURL + @"/"), StripFileScheme(d.Url)).ToString();
                            update.ServerURL = combinedPath.Substring(0, combinedPath.LastIndexOf(@"/") + 1);
                        }
                        else
                        {
                            //HTTP
                            //Build the local path
                            urlpath = sessionTemp + uri.AbsolutePath.Replace(@"/", @"\");
                            update.FileName = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                            //It is required to remove the _2_ which gets added at the end of folder name i.e.
                            //DRIVER1_2_ will be changed to DRIVER1
                            savelocation = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                            savelocation = savelocation.Replace("_2_.xml", "");
                            savelocation = Rendavan.Environment.EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + savelocation + @"\";
                            savelocation = savelocation.Replace(@"\\", @"\");//involved _2_
                            update.LocalPath = savelocation;
                            string combinedPath = uri.ToString();
                            update.ServerURL = combinedPath.Substring(0, combinedPath.LastIndexOf(@"/") + 1);
                        }
                    }
                    else
                    {
                        //to fix the known issue of build environment because
                        //d.Url will be "/repository" which will cause Uri.TryCreate return fail
                        if (d.Url.StartsWith("/"))
                            d.Url = d.Url.TrimStart('/');

                        // A relative "/pkgs/DRIVER1_2_.xml" was trimmed to "pkgs/DRIVER1_2_.xml",
                        // so it is appended to the package server's path rather than replacing it.
                        urlpath = sessionTemp + d.Url.Replace(@"/", @"\");
                        update.FileName = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                        // This folder is replaced a few lines below by the repository folder
                        // derived from the file name.
                        update.LocalPath = urlpath.Substring(0, urlpath.LastIndexOf(@"\") + 1);
                        //It is required to remove the _2_ which gets added at the end of folder name i.e.
                        //DRIVER1_2_ will be changed to DRIVER1
                        savelocation = urlpath.Substring(urlpath.LastIndexOf(@"\") + 1);
                        savelocation = savelocation.Replace("_2_.xml", "");
                        savelocation = Rendavan.Environment.EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + savelocation + @"\";
                        savelocation = savelocation.Replace(@"\\", @"\");
                        update.LocalPath = savelocation;
                        update.ServerURL = new Uri(new Uri(serverURL + @"/"), d.Url.Substring(0, d.Url.LastIndexOf("/") + 1)).ToString();
                    }
                }
                catch (Exception)
                {
                    // If a path cannot be built, placeholder names keep the update in the list
                    // with a file name and folder under sessionTemp.
                    update.FileName = "NonExist.foo";
                    update.LocalPath = sessionTemp + @"NonExist\";
                    update.ServerURL = serverURL + @"/";
                }

                update.Category = d.Category;
                update.XMLFileSize = d.Size;
                // Every update records the same package server as its repository location,
                // whatever branch built its URLs.
                update.RepositoryLocation = serverURL;
                update.XMLSHA256 = d.SHA256;
                update.Source = d.Source;

                updates[i] = update;
                LogUtil.Logger.Info(i + ".- " + updates[i].FileName + "Path: " + updates[i].LocalPath);
            }
        }
        #endregion

        #region CatalogInfo
        /// <summary>
        /// Per-machine-type holder: GetAndParseCatalogDescriptorFile fills the descriptor paths,
        /// GetCatalogFileLocation fills the catalog paths, and DownloadCatalogFile, GetDescriptors
        /// and session.Sources read the catalog ones.
        /// </summary>
        public class CatalogInfo {
            /// <summary>
            ///  url of catalog descriptor file
            /// </summary>
            public string UrlOfCatalogDescritorFile;

            /// <summary>
            ///  local catalog descriptor
            /// </summary>
            public string LocalCatalogDescritorFile;

            /// <summary>
            /// url of catalog file
            /// </summary>
            public string UrlOfCatalogFile;

            /// <summary>
            /// local catalog file
            /// </summary>
            public string LocalCatalogFile;
        }
        #endregion
    }
}
