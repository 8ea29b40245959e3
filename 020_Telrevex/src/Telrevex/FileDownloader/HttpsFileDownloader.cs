/*
 * Downloads a list of file beans over HTTPS to local paths, skipping or reusing copies whose CRC
 * already matches. StartDownloadProcess drives the run. RearrangeFileList removes later beans that
 * share a CRC, and SetTotalBytes fills missing sizes through GetFileSize HEAD requests and checks
 * disk space. Each remaining bean then goes through CacheFile, a retried download and a CRC check,
 * and at the end the removed duplicates are copied from the file fetched for their CRC. The
 * finished flag is shared with Cancel and with the progress properties, which another thread can
 * poll during the run, and configuration properties, including ConnectionSettingsHandler, must be
 * set before the run starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using System.Net;
using Evritra.VantageService.Utilities;

using Telrevex.Util;
using System.IO;
using Telrevex.ConnectionSettings;
using System.Xml;
using Evritra.CertificateValidation;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// from a url or stream
    /// it downloads files to local directory
    /// </summary>
    /// 
    public class HttpsFileDownloader
    {
        #region Global Variables

        /*
		 * blocksize: the block of bytes to read per time
		 */
        private int blockSize = 4096;

        /*
		 * the list of FileToDownloadBean objects to be downloaded
		 */
        private IList fileToDownloadBeanList;

        /*
		 * the number of times it will retry  if a download fails
		 */
        private int retryLimit = 2;

        /*
		 * the time to wait among retries in seconds
		 */
        private int retryWaitTime = 5;

        /// <summary>
        /// Resolved per URL into a ConnectionSettingsBean; StartDownloadProcess and GetFileSize
        /// call it directly, so ConnectionSettingsHandler must be set before either runs.
        /// </summary>
        private IConnectionSettings connectionSettings;

        /*
        * the list of certificates handed to the downloader for SSL downloads
        **/
        private string[] certificates;

        /*the total size in bytes of the files to be downloaded */
        private long totalBytes = 0;

        /*the amount of bytes already downloaded */
        private long downloadedBytes = 0;

        /// <summary>
        /// Number of beans left after RearrangeFileList drops CRC duplicates; set at the start of
        /// each run.
        /// </summary>
        private int totalUpdatesToDownload = 0;

        /// <summary>
        /// When true, SetTotalBytes throws NotEnoughDiskSpace unless the summed size is below the
        /// free space of the first bean's drive.
        /// </summary>
        private bool checkAvailableDiskSpace = true;

        /// <summary>
        /// Milliseconds per second, used to turn retryWaitTime into a Thread.Sleep argument.
        /// </summary>
        private const int SECOND = 1000;

        private const String GET_METHOD = "GET";
        private const String USER_AGENT = "User-Agent";


        /// <summary>
        /// Sent as the User-Agent header when not null; when null no such header is added.
        /// </summary>
        private String userAgent = null;

        /*the number of files handed to a downloader */
        private int downloadFileCount = 0;

        /*set when the process is finished or cancelled */
        private bool finished = false;

        /*the downloader currently in use */
        private IFileDownloader currentDownloader = null;

        /// <summary>
        /// Progress callback handed to every downloader before StartDownload; only GeneralDownload
        /// assigns it, so it stays null for direct StartDownloadProcess calls.
        /// </summary>
        private downloadingDelegate downDelegate;
        #endregion Global Variables

        /// <summary>
        /// HttpsFileDownloader
        /// </summary>
        /// <param name="fileBeans"></param>
        public HttpsFileDownloader(IList fileBeans)
        {
            // The list is used as given; StartDownloadProcess later replaces it with the
            // de-duplicated list.
            this.fileToDownloadBeanList = fileBeans;
        }

        /// <summary>
        /// HttpsFileDownloader
        /// </summary>
        public HttpsFileDownloader()
        {
        }

        /// <summary>
        /// Splits the beans by CRC. The first bean with a given non-empty CRC goes to the returned
        /// list and records CRC to LocalPath in unique, later beans with that CRC go to same, and
        /// beans without a CRC are always kept. For example CRCs A, B, A and none give the first A,
        /// B and the bean without CRC, with the second A in same.
        /// </summary>
        private IList RearrangeFileList(IList fileToDownloadBeanList, Hashtable unique, ArrayList same)
        {
            ArrayList allFiles = new ArrayList();
            FileToDownloadBean bean = null;
            if (fileToDownloadBeanList != null)
            {
                for (int i = 0; i < fileToDownloadBeanList.Count; i++)
                {
                    bean = (FileToDownloadBean)fileToDownloadBeanList[i];
                    try
                    {
                        if (bean.CRC != null && bean.CRC.Length > 0)
                        {
                            if (!unique.ContainsKey(bean.CRC))
                            {
                                allFiles.Add(bean);
                                unique.Add(bean.CRC, bean.LocalPath);
                            }
                            else
                            {
                                // Beans in same are not downloaded; at the end of the run the
                                // first bean's file is copied to their LocalPath.
                                same.Add(bean);
                            }
                        }
                        else
                        {
                            allFiles.Add(bean);
                        }
                    }
                    catch (Exception e)
                    {
                        // A bean that throws here, such as a null entry whose CRC cannot be read,
                        // ends up in neither list.
                        LogUtil.Logger.Info(e.Message);
                    }
                }
            }
            return allFiles;
        }

        /// <summary>
        /// this method allows to download one specific file
        /// </summary>
        /// <param name="bean"></param>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate = null)
        {
            if (bean != null)
            {
                // Replaces the whole list with the single bean, so any earlier list on this
                // instance is discarded.
                this.FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;
                // Clears finished, which a completed or cancelled run leaves set; without it
                // StartDownloadProcess would return at once.
                Reset();
                StartDownloadProcess();
            }
        }

        /// <summary>
        /// Only the finished flag is cleared; totalBytes, downloadedBytes and the counters keep
        /// their values from earlier runs.
        /// </summary>
        private void Reset()
        {
            finished = false;
        }

        /// <summary>
        /// StartDownloadProcess
        /// </summary>
        public void StartDownloadProcess()
        {
            // Local paths already satisfied in this run; a bean whose LocalPath is listed here
            // counts as already downloaded without looking at the disk.
            ArrayList downloadedFiles = new ArrayList();

            #region Return if list is empty

            if (fileToDownloadBeanList == null)
            {
                DownloadException e = new DownloadException("The list of files to download is null");
                LogUtil.Logger.Error(e.Message);
                throw e;
            }
            // An empty list returns without setting finished.
            if (fileToDownloadBeanList.Count == 0)
                return;
            #endregion Return if list is empty

            // A run that already finished or was cancelled does nothing until Reset clears the
            // flag.
            if (finished)
                return;

            Hashtable uniqueDonwloaded = new Hashtable();
            ArrayList same = new ArrayList();
            // The de-duplicated list replaces the field, so the FileToDownloadBeanList property no
            // longer holds the beans moved into same.
            fileToDownloadBeanList = RearrangeFileList(fileToDownloadBeanList, uniqueDonwloaded, same);

            // May send HEAD requests and may throw NotEnoughDiskSpace before anything is
            // downloaded.
            SetTotalBytes(fileToDownloadBeanList);

            totalUpdatesToDownload = (fileToDownloadBeanList == null) ? 0 : fileToDownloadBeanList.Count;

            if (finished)
                return;


            // Setting finished makes Progress report 100 even though nothing was fetched.
            if (totalUpdatesToDownload == 0)
            {
                finished = true;
                return;
            }

            // The connection settings found for the first bean's server path are used for every
            // bean in the list.
            ConnectionSettingsBean connectionSetting = connectionSettings.GetConnectionForURL(((FileToDownloadBean)fileToDownloadBeanList[0]).ServerPath);

            // A downloader is requested from the factory for each bean; the loop stops as soon as
            // Cancel sets finished.
            for (int i = 0; i < this.fileToDownloadBeanList.Count && !finished; ++i)
            {
                IFileDownloader fDownloader = FactoryFileDownloader.GetInstance(connectionSetting, DownloaderMethod.GET, DownloaderType.HTTPS);

                if (fDownloader != null)
                {
                    FileToDownloadBean fBean = (FileToDownloadBean)fileToDownloadBeanList[i];


                    // Do not use https download for share repository.
                    if (fBean.ServerPath.StartsWith(@"\\"))
                        continue;

                    // Beans already Failed, for example because SetTotalBytes could not get their
                    // size, skip the cache check.
                    if (fBean.Status != DownloadStatus.Failed)
                    {
                        try
                        {
                            if (finished) return;
                            // CacheFile returns true only when an existing local file matches the
                            // CRC; otherwise it may delete the stale file so the download below
                            // writes a fresh one.
                            if (downloadedFiles.Contains(fBean.LocalPath) || this.CacheFile(fBean))
                            {
                                fBean.Status = DownloadStatus.AlreadyDownloaded;
                                if (!downloadedFiles.Contains(fBean.LocalPath))
                                    downloadedFiles.Add(fBean.LocalPath);
                            }
                            if (finished) return;
                        }
                        catch (Exception ex)
                        {
                            // An error in the cache check is only logged, and the bean is still
                            // downloaded.
                            LogUtil.Logger.Error(ex.Message);
                        }
                    }

                    // Skipped beans still add their Size to downloadedBytes so progress reaches
                    // the total; for a bean marked Failed by SetTotalBytes this adds 0.
                    if ((fBean.Status == DownloadStatus.AlreadyDownloaded) || (fBean.Status == DownloadStatus.Failed))
                    {
                        this.downloadedBytes += fBean.Size;
                        if (finished) return;
                        continue;
                    }

                    try
                    {
                        if (fDownloader != null)
                        {
                            fDownloader.connectionSettingsBean = connectionSetting;

                            // Only a DirectFileDownloader receives the block size, redirect,
                            // header, method and certificate settings.
                            if (fDownloader is DirectFileDownloader directDownloader)
                            {
                                directDownloader.AllowRedirect = true;
                                directDownloader.BlockSize = this.blockSize;
                                if (userAgent != null)
                                {
                                    // A User-Agent header already present on the downloader is
                                    // kept rather than added again.
                                    if (string.IsNullOrEmpty(directDownloader.GetRequestHeader(USER_AGENT)))
                                    {
                                        directDownloader.AddHeader(USER_AGENT, userAgent);
                                    }
                                    directDownloader.WriteResponseErrorStream = false;
                                }
                                directDownloader.Method = GET_METHOD;
                                directDownloader.Certificates = this.Certificates;
                            }

                            fDownloader.fileToDownloadBean = fBean;

                            // Counts beans handed to a downloader, including ones that later fail.
                            downloadFileCount++;

                            LogUtil.Logger.Info("Https unique identifier: User-Agent," + userAgent);

                            // attempt counts failures with a retryable status; with retryLimit 2 a
                            // bean gets up to three requests and two waits of retryWaitTime
                            // seconds before being marked Failed.
                            int attempt = 0;
                            bool downloaded = false;
                            bool switchedToHttps = false;
                            do
                            {
                                if (finished)
                                    return;

                                // Published so Cancel can stop this transfer and DownloadedBytes
                                // and Progress can add its partial byte count.
                                currentDownloader = fDownloader;
                                fDownloader.SetDownloadDelegate(downDelegate);
                                fDownloader.StartDownload();

                                if (finished)
                                    return;

                                if (fDownloader is DirectFileDownloader eDownloader)
                                {
                                    // ResponseStatus is read as an HTTP status code and decides
                                    // whether to stop, fail for good or retry.
                                    HttpStatusCode status = (HttpStatusCode)(eDownloader).ResponseStatus;
                                    switch (status)
                                    {
                                        case HttpStatusCode.OK:
                                        case HttpStatusCode.Created:
                                        case HttpStatusCode.NoContent:
                                        case HttpStatusCode.ResetContent:
                                        case HttpStatusCode.PartialContent:
                                            currentDownloader = null;
                                            downloaded = true;
                                            fBean.Status = DownloadStatus.Downloaded;
                                            LogUtil.Logger.Info("Download finished successfully with code: " + status.ToString());
                                            break;
                                        // These statuses end the loop at once by pushing attempt
                                        // past retryLimit, with no retry or wait.
                                        case HttpStatusCode.Forbidden:
                                        case HttpStatusCode.NotFound:
                                        case HttpStatusCode.Gone:
                                            currentDownloader = null;
                                            attempt = retryLimit + 1;
                                            fBean.Status = DownloadStatus.Failed;
                                            LogUtil.Logger.Info("Download failed: " + fBean.ServerPath + " Error: " + status.ToString());
                                            break;
                                        default:
                                            // Trace with retryLimit 2: the first failure sets
                                            // attempt 1 and waits, the second sets 2 and waits,
                                            // and the third sets 3, which exceeds the limit, marks
                                            // the bean Failed and ends the loop. The log shows
                                            // attempt - 1, so the two waits read #0 and #1.
                                            attempt++;
                                            if (attempt <= retryLimit)
                                            {
                                                LogUtil.Logger.Info(String.Format(@"Failed request in attempt #{0}, wait for {1} seconds.", attempt - 1, retryWaitTime));
                                                Thread.Sleep(retryWaitTime * SECOND);
                                            }
                                            else
                                                fBean.Status = DownloadStatus.Failed;
                                            break;
                                    }
                                    LogUtil.Logger.Info("Download finished with code: " + ((HttpStatusCode)(eDownloader).ResponseStatus).ToString());
                                }
                                else if (fDownloader is Common.telrevex_filedownloader.BITSDownloader bitsDownloader)
                                {
                                    // The BITS downloader reports a DownloadStatus directly, and
                                    // any status other than Downloaded ends the retry loop.
                                    fBean.Status = bitsDownloader.ResponseStatus;
                                    if (fBean.Status == DownloadStatus.Downloaded)
                                    {
                                        downloaded = true;
                                    }
                                    else
                                    {
                                        attempt = retryLimit + 1;
                                        fDownloader = FactoryFileDownloader.GetInstance(connectionSetting, DownloaderMethod.GET, DownloaderType.HTTPS);
                                        if (fDownloader is DirectFileDownloader)
                                        {
                                            LogUtil.Logger.Warn("Switch from BITS to https download.");
                                            // Decrementing i makes the outer loop visit this bean
                                            // again with a fresh downloader from the factory;
                                            // setting Downloaded instead of keeping the BITS
                                            // failure status lets the bean pass the Failed checks
                                            // on that pass.
                                            i--;
                                            switchedToHttps = true;
                                            fBean.Status = DownloadStatus.Downloaded;
                                        }
                                    }
                                    LogUtil.Logger.Info("Download finished with code: " + fBean.Status.ToString());
                                }

                                if (downloaded)
                                {
                                    if (finished)
                                        return;

                                    // After a transfer, CacheFile serves as the CRC check: a
                                    // mismatch makes it record and delete the file and return
                                    // false, so the bean becomes Failed, while a match records the
                                    // local path. Beans without a CRC are accepted unchecked.
                                    if (!string.IsNullOrEmpty(fBean.CRC))
                                    {
                                        if (!this.CacheFile(fBean) && !downloadedFiles.Contains(fBean.LocalPath))
                                        {
                                            fBean.Status = DownloadStatus.Failed;
                                            LogUtil.Logger.Warn(fBean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from Quest");
                                        }
                                        else if (!downloadedFiles.Contains(fBean.LocalPath))
                                            downloadedFiles.Add(fBean.LocalPath);
                                    }

                                    if (finished)
                                        return;
                                }
                            }
                            while ((attempt <= retryLimit) && !downloaded && !finished);

                            lock (this)
                            {
                                // The size is added whether or not the download succeeded, so
                                // progress counts files handled rather than bytes fetched; a bean
                                // switched from BITS to HTTPS adds it on its revisit instead.
                                if (!switchedToHttps)
                                    this.downloadedBytes += fBean.Size;
                                currentDownloader = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Connection, proxy, certificate and download exceptions end the whole run
                        // and reach the caller with finished still false; any other exception
                        // fails only this bean. ConnectException is rethrown as a new instance
                        // carrying the same message.
                        if (e is ConnectException)
                        {
                            throw new ConnectException(e.Message);
                        }
                        else if (e is DownloadException)
                        {
                            throw e;
                        }
                        else if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException)
                        {
                            throw e;
                        }
                        else if (e is SocksConnectionException || e is ProxyConnectionException || e is CertificateValidationException)
                        {
                            throw e;
                        }
                        // The failed bean's size still counts toward downloadedBytes, as for the
                        // skipped beans above.
                        downloadedBytes += fBean.Size;
                        fBean.Status = DownloadStatus.Failed;
                        LogUtil.Logger.Error("An exception ocurred while downloading " + fBean.ServerPath + "\n\tStatus set to FAILED, e:" + e.Message);
                    }
                }
            }

            // Copies each CRC duplicate from the LocalPath of the first bean with that CRC, only
            // when the destination does not exist yet. A copy that throws, for example because no
            // source file is present, is logged and skipped.
            for (int i = 0; i < same.Count; i++)
            {
                FileToDownloadBean fileToBeDownload = (FileToDownloadBean)same[i];
                if (uniqueDonwloaded.ContainsKey(fileToBeDownload.CRC))
                {
                    string sourceFile = (string)uniqueDonwloaded[fileToBeDownload.CRC];
                    string destFile = fileToBeDownload.LocalPath;
                    if (!File.Exists(destFile))
                    {
                        try
                        {
                            File.Copy(sourceFile, destFile, true);
                        }
                        catch (Exception e)
                        {
                            LogUtil.Logger.Warn(e.Message);
                            continue;
                        }
                        LogUtil.Logger.Info("copy file from: " + sourceFile + " To: " + destFile);
                    }
                }
            }
            // Set on normal completion as well as by Cancel, so IsCancelled also returns true
            // after a finished run and Progress reports 100.
            this.finished = true;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            // StartDownloadProcess checks the flag at many points and returns at the next one; the
            // running transfer is asked to stop as well.
            finished = true;
            if (currentDownloader != null)
                currentDownloader.CancelDownload();
        }

        /// <summary>
        /// IsCancelled
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                return this.finished;
            }
        }

        /// <summary>
        /// A bean whose Size is 0 gets its size from a HEAD request. If none is found (a result of
        /// 0 or -1), the bean is marked Failed and adds nothing to totalBytes, and Cancel stops the
        /// loop early.
        /// </summary>
        private void SetTotalBytes(IList beans)
        {
            #region Calculte the Total of the files size in bytes

            for (int i = 0; i < beans.Count; ++i)
            {
                if (finished)
                    break;
                if (((FileToDownloadBean)beans[i]).Size == 0)
                {
                    long fileSize = GetFileSize(((FileToDownloadBean)beans[i]).ServerPath);
                    if (fileSize <= 0)
                    {
                        ((FileToDownloadBean)beans[i]).Status = DownloadStatus.Failed;
                    }
                    else
                    {
                        ((FileToDownloadBean)beans[i]).Size = fileSize;
                        totalBytes += fileSize;
                    }
                }
                else
                {
                    totalBytes += ((FileToDownloadBean)beans[i]).Size;
                }
            }

            if (checkAvailableDiskSpace)
                if (totalBytes > 0 && beans.Count > 0)
                {
                    // Takes the local path up to and including the first volume separator, so
                    // "c:/test/downloads/pack1.exe" gives "c:"; the first bean's drive stands for
                    // all beans.
                    string totalBytesDriveConnector = ((FileToDownloadBean)beans[0]).LocalPath.Substring(0, ((FileToDownloadBean)beans[0]).LocalPath.IndexOf(Path.VolumeSeparatorChar.ToString()) + 1);
                    // Equality also throws, so the download needs strictly more free space than
                    // its total.
                    if ((ulong)totalBytes >= DiskUtilities.AvailableDiskSpaceByAPI(totalBytesDriveConnector))
                    {
                        LogUtil.Logger.Info("Target drive: " + totalBytesDriveConnector + " Total amount of bytes to download: " + totalBytes.ToString());
                        throw new NotEnoughDiskSpace("Insufficient disk space");
                    }
                }

            LogUtil.Logger.Info("Total amount of bytes to download: " + totalBytes.ToString());
            #endregion Calculte the Total of the files size in bytes
        }

        /// <summary>
        /// GetFileSize
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public long GetFileSize(string url)
        {
            // Sends a HEAD request through a DirectFileDownloader and parses the Content-Length
            // header. It returns -1 when the factory gives no direct downloader, the header is
            // absent, or another error occurs, such as an unparsable length. WebException and
            // connection, proxy, certificate and download exceptions propagate, with
            // ProxyConnectionException turned into ConnectException.
            ConnectionSettingsBean bean = null;
            try
            {
                FileToDownloadBean fileInfo = new FileToDownloadBean();
                fileInfo.ServerPath = url;

                bean = connectionSettings.GetConnectionForURL(url);
                IFileDownloader downloader = FactoryFileDownloader.GetInstance(bean, DownloaderMethod.HEAD, DownloaderType.HTTPS);
                if (downloader != null)
                {
                    if (downloader is DirectFileDownloader directDownloader)
                    {
                        fileInfo.LocalPath = "";

                        directDownloader.connectionSettingsBean = bean;
                        directDownloader.Certificates = Certificates;
                        directDownloader.fileToDownloadBean = fileInfo;
                        directDownloader.AllowRedirect = true;
                        directDownloader.Method = "HEAD";
                        directDownloader.WriteResponseErrorStream = false;

                        LogUtil.Logger.Info("Https unique identifier: User-Agent," + userAgent);

                        // Unlike StartDownloadProcess, this adds the header without checking for
                        // an existing one.
                        if (userAgent != null)
                            directDownloader.AddHeader(USER_AGENT, userAgent);

                        downloader.StartDownload();

                        string result = (directDownloader).GetHeader("Content-Length");
                        if (result != null)
                            return long.Parse(result);
                    }
                }

                return -1;

            }
            catch (WebException we)
            {
                LogUtil.Logger.Warn(we.Status.ToString() + ", " + ((int)we.Status).ToString());
                throw we;
            }
            catch (Exception e)
            {
                if (e is ProxyConnectionException)
                {
                    throw new ConnectException(e.Message);
                }
                else if (e is ConnectException)
                {
                    throw e;
                }
                else if (e is DownloadException)
                {
                    throw e;
                }
                else if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException)
                    throw e;
                else if (e is CertificateValidationException)
                    throw e;

                LogUtil.Logger.Error("An exception ocurred while getting the Content-Length header for " + url + ",e:" + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Returns true only when the bean has a CRC, the local file exists and its hash validates
        /// against that CRC. A file that fails the check is passed to RecordCrcFailedFileInCache
        /// with its SHA-256 hash and package title, then deleted. A file whose bean has no CRC is
        /// deleted without being recorded.
        /// </summary>
        private bool CacheFile(FileToDownloadBean fileBean)
        {
            FileInfo localFile = new System.IO.FileInfo(fileBean.LocalPath);

            #region if it doesn't have crc it will override the current file

            if (fileBean.CRC != null && fileBean.CRC != "")
            {
                if (localFile.Exists)
                {
                    LogUtil.Logger.Info(fileBean.LocalPath + " is already in the local file system, we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC);
                    if (CrcGenerator.ValidateCrc(fileBean.LocalPath, fileBean.CRC, true))
                    {
                        LogUtil.Logger.Info(fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
                        return true;
                    }

                    LogUtil.Logger.Warn(fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC, this file will be downloaded and the current file in the client system will be deleted.");
                    // The hash and title are read before the delete below, while the file still
                    // exists.
                    string localCrc = CrcGenerator.GetSHA256Hash(fileBean.LocalPath);
                    EnvironmentUtilities.RecordCrcFailedFileInCache(fileBean.LocalPath, localCrc, GetPackageTitleName(fileBean.LocalPath));
                    File.Delete(fileBean.LocalPath);
                }
            }
            else if (File.Exists(fileBean.LocalPath))
            {
                LogUtil.Logger.Warn(fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
                File.Delete(fileBean.LocalPath);
            }
            #endregion if it doesn't have crc it will override the current file

            return false;
        }

        /// <summary>
        /// Returns the text of the first Title/Desc element of a trusted XML package file, falling
        /// back to the bare file name when the file is not XML or fails the trust check.
        /// </summary>
        private string GetPackageTitleName(string fileLocation)
        {
            var xmlFile = new XmlDocument();
            xmlFile.PreserveWhitespace = true;
            // Loads the downloaded file as XML; a file that is not XML is recorded under its
            // file name.
            try
            {
                xmlFile.Load(fileLocation);
            }
            catch (XmlException)
            {
                return Path.GetFileName(fileLocation);
            }

            if (!ValidadeXML(xmlFile))
            {
                LogUtil.Logger.Error("Validate Package xml failed");
                return Path.GetFileName(fileLocation);
            }

            return xmlFile.DocumentElement.SelectSingleNode("//Title/Desc").InnerText;
        }

        /// <summary>
        /// Passes the whole document text to XMLFileValidator and accepts only TrustStatus.TRUSTED.
        /// </summary>
        private static bool ValidadeXML(XmlDocument xml)
        {
            var xmlValidator = new XMLFileValidator();
            return xmlValidator.GetTrustStatus(xml.OuterXml) == TrustStatus.TRUSTED;
        }

        #region Properties

        /// <summary>
        /// FileToDownloadBeanList
        /// </summary>
        public IList FileToDownloadBeanList
        {
            get { return fileToDownloadBeanList; }
            set { fileToDownloadBeanList = value; }
        }

        /// <summary>
        /// Certificates
        /// </summary>
        public string[] Certificates
        {
            get { return certificates; }
            set { certificates = value; }
        }

        /// <summary>
        /// TotalBytes
        /// </summary>
        public long TotalBytes
        {
            get
            {
                return totalBytes;
            }
        }

        /// <summary>
        /// TotalUpdatesToDownload
        /// </summary>
        public int TotalUpdatesToDownload
        {
            get { return totalUpdatesToDownload; }
        }

        /// <summary>
        /// DownloadFileCount
        /// </summary>
        public int DownloadFileCount
        {
            get { return downloadFileCount; }
        }

        /// <summary>
        /// DownloadedBytes
        /// </summary>
        public long DownloadedBytes
        {
            get
            {
                // Adds the active transfer's partial bytes to the bytes of handled beans, so the
                // value moves during a single download.
                if (currentDownloader != null)
                    return currentDownloader.DownloadedBytes + downloadedBytes;
                return downloadedBytes;
            }
        }

        /// <summary>
        /// RemainingBytes
        /// </summary>
        public long RemainingBytes
        {
            get
            {
                // Unlike DownloadedBytes, this ignores the active transfer's partial bytes.
                return totalBytes - downloadedBytes;
            }
        }

        /// <summary>
        /// Progress
        /// </summary>
        public int Progress
        {
            get
            {
                // Percentages are truncated, so 1,500 of 4,000 bytes gives 37; any exception while
                // computing returns 0.
                try
                {
                    if (finished)
                        return 100;
                    if (currentDownloader == null)
                    {
                        // With no known total, 0 is returned instead of dividing by zero.
                        if (totalBytes == 0)
                            return 0;
                        return (int)(((double)downloadedBytes / (double)totalBytes) * 100);
                    }
                    if (downloadedBytes == 0 && currentDownloader == null)
                        return 0;
                    // With a transfer running, its partial bytes count too: 2,000 done plus 600 in
                    // progress of 4,000 gives 65.
                    return (int)(((double)(downloadedBytes + currentDownloader.DownloadedBytes) / (double)totalBytes) * 100);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// BlockSize
        /// </summary>
        public int BlockSize
        {
            // Passed to each DirectFileDownloader as its read block size.
            set { this.blockSize = value; }
        }

        /// <summary>
        /// RetryLimit
        /// </summary>
        public int RetryLimit
        {
            // Number of retries after the first failed request for retryable statuses, not the
            // total number of tries.
            set { this.retryLimit = value; }
        }

        /// <summary>
        /// RetryWaitTime
        /// </summary>
        public int RetryWaitTime
        {
            // Seconds; multiplied by SECOND before Thread.Sleep.
            set { this.retryWaitTime = value; }
        }

        /// <summary>
        /// ConnectionSettings
        /// </summary>
        public IConnectionSettings ConnectionSettingsHandler
        {
            set { this.connectionSettings = value; }
        }

        /// <summary>
        /// CheckAvailableDiskSpace
        /// </summary>
        public bool CheckAvailableDiskSpace
        {
            // Setting it to false skips the free-space check in SetTotalBytes.
            set { this.checkAvailableDiskSpace = value; }
        }

        /// <summary>
        /// UserAgent
        /// </summary>
        public string UserAgent
        {
            set { this.userAgent = value; }
        }
        #endregion Properties
        /// <summary>
        /// Main
        /// </summary>
        public static void Main()
        {
            // Two sample beans with Size 0 force SetTotalBytes to fetch their sizes; the run
            // starts on a separate thread while this thread polls progress.
            FileToDownloadBean fileToDwn1 = new FileToDownloadBean();
            fileToDwn1.LocalPath = "c:/test/downloads/pack1.exe";
            fileToDwn1.ServerPath = "https://localhost/pack1.exe";
            fileToDwn1.CRC = "7256F21C1AFE0FAC766FC124D3D43CEFF986A045";
            fileToDwn1.Size = 0;

            FileToDownloadBean fileToDwn2 = new FileToDownloadBean();
            fileToDwn2.LocalPath = "c:/test/downloads/java.zip";
            fileToDwn2.ServerPath = "https://localhost/java.zip";
            fileToDwn2.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
            fileToDwn2.Size = 0;

            ArrayList list = new ArrayList();
            list.Add(fileToDwn1);
            list.Add(fileToDwn2);

            string[] cert = { ".vendor-one.example", "localhost", ".vendor-two.example" };

            HttpsFileDownloader directDownload = new HttpsFileDownloader();
            directDownload.FileToDownloadBeanList = list;
            directDownload.Certificates = cert;
            directDownload.BlockSize = 1024;
            Thread t = new Thread(new ThreadStart(directDownload.StartDownloadProcess));
            t.Start();
            new ProgressClass(directDownload);
        }
    }

    /// <summary>
    /// Prints progress and byte counts every half second until Progress reaches 100, then waits for
    /// a line of input. An exception while polling also ends the loop after an extra wait for
    /// input.
    /// </summary>
    internal class ProgressClass
    {
        public ProgressClass(HttpsFileDownloader downloader)
        {
            try
            {
                Console.WriteLine("Start: " + downloader.Progress.ToString());
                while (downloader.Progress < 100)
                {
                    Console.Write("Progress: " + downloader.Progress.ToString() + "%. ");
                    if (downloader.TotalBytes != 0)
                    {
                        Console.Write(downloader.DownloadedBytes.ToString() + " / " + downloader.TotalBytes.ToString());
                    }
                    Console.WriteLine();
                    Thread.Sleep(500);

                }
            }
            catch (Exception)
            {
                Console.ReadLine();
            }
            Console.WriteLine("Fuera del while");
            Console.ReadLine();

        }
    }
}
