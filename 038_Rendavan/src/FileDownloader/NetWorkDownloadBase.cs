using System;
using System.Collections;
using System.Net;
using Rendavan.Environment;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;

namespace Rendavan.FileDownloader
{
    /// <summary>
    /// What the network downloaders share: the connection settings, request headers, the block
    /// size and retry policy, the HTTP status of the last response and the cancel flag.
    /// </summary>
    public abstract class NetWorkDownloadBase
    {
        public const string ACCEPT = "Accept";
        public const string CONTENT_TYPE = "Content-Type";
        public const string CONTENT_LENGTH = "Content-Length";
        public const string USER_AGENT = "User-Agent";
        public const string GET_METHOD = "GET";
        public const string HEAD_METHOD = "HEAD";

        /// <summary>
        /// Milliseconds in a second, for the retry wait.
        /// </summary>
        protected const int SECOND = 1000;

        protected static EnvironmentManager em = EnvironmentManager.Instance;

        protected ConnectionSettingsBean connectionBean;
        protected Hashtable requestHeaders;
        protected string userAgent = em.HTTPCustomHeader;
        protected string method = GET_METHOD;
        protected bool cancel;
        protected int retryLimit = em.HTTPSPackageRetryLimit;
        protected int retryWaitTime = em.HTTPSPackageRetryWaitTime;
        protected int responseStatus;
        protected string _exceptionMessage = string.Empty;

        public int BlockSize { get; set; } = 65536;

        public bool AllowRedirect { get; set; } = true;

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// A request that a downloader already has under way; a new start is refused while it is set.
        /// </summary>
        public WebRequest Request { get; protected set; }

        /// <summary>
        /// HTTP status of the last response; -1 when the server name could not be resolved.
        /// </summary>
        public int ResponseStatus
        {
            get { return responseStatus; }
        }

        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
        }

        public void AddRequestHeader(string name, string value)
        {
            if (requestHeaders == null)
            {
                requestHeaders = new Hashtable();
            }
            requestHeaders[name] = value;
        }

        /// <summary>
        /// True when the download was cancelled; the file is then marked so.
        /// </summary>
        protected bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A file already at its local path with the expected checksum needs no download; one
        /// with another checksum is recorded and deleted, so that it is fetched again.
        /// </summary>
        protected bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }
            string localPath = fileInfo.Bean.LocalPath;
            if (string.IsNullOrEmpty(fileInfo.Bean.CRC) || !System.IO.File.Exists(localPath))
            {
                return false;
            }
            if (Rendavan.Util.StringUtil.CheckFileCRC(localPath, fileInfo.Bean.CRC))
            {
                fileInfo.Bean.Status = DownloadStatus.AlreadyDownload;
                fileInfo.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                return true;
            }
            EnvironmentUtilities.RecordCrcFailedFileInCache(localPath, string.Empty, string.Empty);
            System.IO.File.Delete(localPath);
            return false;
        }

        /// <summary>
        /// Sets the file's state from the HTTP status of the response: 200/206 finished, 416 (the
        /// file is complete already) finished, 404/410 not found, 408, 429 and 5xx worth another
        /// try, anything else failed.
        /// </summary>
        protected void checkHttpsStatus(FileDownloadInfo fileInfo)
        {
            switch (responseStatus)
            {
                case 200:
                case 206:
                case 416:
                    fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                    break;
                case 404:
                case 410:
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    break;
                case 408:
                case 429:
                    fileInfo.DlStatus = FileDownloadStatus.NeedRetryAgain;
                    break;
                default:
                    fileInfo.DlStatus = responseStatus >= 500 ? FileDownloadStatus.NeedRetryAgain : FileDownloadStatus.Failed;
                    break;
            }
        }
    }
}
