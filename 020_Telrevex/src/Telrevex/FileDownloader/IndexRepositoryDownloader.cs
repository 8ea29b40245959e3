/*
 * Downloads a list of file beans from an index repository, either a shared UNC location or over
 * HTTP, into local paths, with CRC checks before and after each file. StartDownLoader sorts the
 * list by server path, sums sizes and checks disk space in SetTotalSize, and picks one downloader
 * from the first bean's server path. It then runs CacheFiles, the transfer and CacheAfterFiles for
 * each bean. The finished flag set by Cancel is checked between these steps, and the UNC
 * authenticator is disconnected when the run ends, so Authenticator must be set beforehand.
 */
using System;
using System.Collections;

using Evritra.VantageService.Utilities;

using Telrevex.Util;
using System.IO;
using Telrevex.UNC_Authenticator;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// Compares download beans by server path, ignoring case.
    /// </summary>
    public class myReverserClass : IComparer
    {
        /// <summary>
        /// Orders ascending by ServerPath without regard to case; an item that is not a
        /// FileToDownloadBean compares as a null path.
        /// </summary>
        int IComparer.Compare(Object x, Object y)
        {
            FileToDownloadBean a = x as FileToDownloadBean;
            FileToDownloadBean b = y as FileToDownloadBean;
            return (new CaseInsensitiveComparer()).Compare(a?.ServerPath, b?.ServerPath);
        }
    }

    /// <summary>
    /// Downloads files from an index repository.
    /// </summary>
    public class IndexRepositoryDownloader : DownloadReporter
    {
        #region Global Variables

        /*
		* The list of FileToDownloadBean objects, this contains information
		* related with the file to download from index repository.
		*/
        IList filetodownloadbeanlist;

        /*
		* Size in Bytes of the file to be downloaded.
		*/
        private long downloadedbytes;

        /*
		* Total Size in Bytes of the file to be downloaded.
		*/
        private long totalbytes;

        /*
		* This local variable means to stop the proccess of downloading instructed by user.
		*/
        private bool finished;
        private downloadingDelegate progressDelegate;

        /// <summary>
        /// Handed to IndexRepositoryFileDownloader and disconnected in StartDownLoader's finally
        /// block, whether the run succeeded or threw.
        /// </summary>
        private IUncAuthenticator unc;

        private const string DOUBLE_SLASHES = @"\\";

        /// <summary>
        /// Created once per StartDownLoader run and reused for every bean; Cancel calls it to stop
        /// the active transfer.
        /// </summary>
        private IFileDownloader fileDownloader;

        /*
		* This local variable indicate the block size for every download quantum.
		*/
        int blockSize = 8192;

        /// <summary>
        /// When false, CRC checks apply only to server paths starting with HTTPS, ignoring case and
        /// surrounding spaces; for other paths an existing local file is deleted and fetched again,
        /// and a downloaded file is kept unverified.
        /// </summary>
        private bool needCheckCRC = true;
        #endregion Global Variables

        public IndexRepositoryDownloader()
        {
            needCheckCRC = true;
        }

        public IndexRepositoryDownloader(bool checkCRC)
        {
            this.needCheckCRC = checkCRC;
        }

        #region Properties

        /// <summary>
        /// Finished
        /// </summary>
        public bool Finished
        {
            get
            {
                return finished;
            }
        }

        /// <summary>
        /// FileToDownloadBeanList
        /// </summary>
        public IList FileToDownloadBeanList
        {
            get { return filetodownloadbeanlist; }
            set { filetodownloadbeanlist = value; }
        }

        /// <summary>
        /// Progress
        /// </summary>
        public int Progress
        {
            get
            {
                // Integer arithmetic truncates, so 750 of 2,000 bytes gives 37; the result is 0
                // while the total is 0.
                return (totalbytes != 0) ? (int)(DownloadedBytes * 100 / TotalBytes) : 0;
            }
        }

        /// <summary>
        /// TotalBytes
        /// </summary>
        public long TotalBytes
        {
            get
            {
                return totalbytes;
            }

            set
            {
                totalbytes = value;
            }
        }

        /// <summary>
        /// DownloadedBytes
        /// </summary>
        public long DownloadedBytes
        {
            get
            {
                return downloadedbytes;
            }

            set
            {
                downloadedbytes = value;
            }
        }

        /// <summary>
        /// RemainingBytes
        /// </summary>
        public long RemainingBytes
        {
            get
            {
                return TotalBytes - downloadedbytes;
            }
        }

        /// <summary>
        /// BlockSize
        /// </summary>
        public int BlockSize
        {
            get { return this.blockSize; }
            set { this.blockSize = value; }
        }

        /// <summary>
        /// Authenticator
        /// </summary>
        public IUncAuthenticator Authenticator
        {
            set { this.unc = value; }
        }

        #endregion Properties

        /// <summary>
        /// it sets the total bytes need it to be downloaded
        /// </summary>
        public void SetTotalSize()
        {
            #region Calculte the Total of the files size in bytes

            // Adds every bean's Size to TotalBytes, with a null or non-bean entry adding 0, and
            // returns without the disk check if cancelled.
            FileToDownloadBean fileDownloadedUpdate = null;
            for (int i = 0; i < filetodownloadbeanlist.Count; i++)
                if (!this.Finished)
                {
                    fileDownloadedUpdate = filetodownloadbeanlist[i] as FileToDownloadBean;
                    this.TotalBytes += fileDownloadedUpdate?.Size ?? 0;
                }
                else
                    return;

            // The last bean's root stands for all beans: Path.GetPathRoot of "C:\data\a.cab" is
            // "C:\", and Remove(2, 1) leaves "C:". Equality also counts as too little space.
            if (fileDownloadedUpdate != null && (ulong)TotalBytes >= DiskUtilities.AvailableDiskSpaceByAPI(Path.GetPathRoot(fileDownloadedUpdate.LocalPath).Remove(2, 1)))
            {
                // For a local path starting with \\ the shortage is only logged, not thrown.
                if (fileDownloadedUpdate.LocalPath.StartsWith(DOUBLE_SLASHES))
                    LogUtil.Logger.Info("The disk space not enough exception was not thrown because the diskspace can not be calculated");
                else
                {
                    LogUtil.Logger.Error("The disk space is not enough");
                    throw new NotEnoughDiskSpace();
                }
            }

            LogUtil.Logger.Info("TotalBytes was calculated without any problems");

            #endregion Calculte the Total of the files size in bytes
        }

        /// <summary>
        /// CacheFiles
        /// </summary>
        /// <param name="bean"></param>
        public void CacheFiles(FileToDownloadBean bean)
        {
            if (Finished)
                return;

            // A bean without a CRC never counts as cached: any existing file is deleted and the
            // bean is fetched again.
            if (bean.CRC == null)
            {
                if (File.Exists(bean.LocalPath))
                {
                    DiskUtilities.DeleteFileLongPath(bean.LocalPath);
                }
                return;
            }

            if (File.Exists(bean.LocalPath))
            {
                // Only a verified match counts the bean's Size as downloaded and marks it
                // AlreadyDownloaded. A mismatch, or a file left unchecked because needCheckCRC is
                // false and the path is not HTTPS, falls through to deletion.
                if (needCheckCRC || bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS"))
                    if (CrcGenerator.ValidateCrc(bean.LocalPath, bean.CRC, true))
                    {
                        LogUtil.Logger.Info("the File " + bean.LocalPath + " already Exist in the local path");
                        this.DownloadedBytes += bean.Size;
                        bean.Status = DownloadStatus.AlreadyDownloaded;
                        return;
                    }
                //we ensure here that if the file is dirty it will be removed before download it
                EnvironmentUtilities.RecordCrcFailedFileInCache(bean.LocalPath, "", "");
                DiskUtilities.DeleteFileLongPath(bean.LocalPath);
            }
        }

        /// <summary>
        /// CacheAfterFiles
        /// </summary>
        /// <param name="bean"></param>
        public void CacheAfterFiles(FileToDownloadBean bean)
        {
            if (!needCheckCRC && !bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")) return;

            if (Finished) return;//if the current process was cancelled we need to cancel this operation

            if (bean.CRC != null)
                if (File.Exists(bean.LocalPath))
                {
                    // On a mismatch the file is deleted, but the bean's status is not changed
                    // here.
                    if (!CrcGenerator.ValidateCrc(bean.LocalPath, bean.CRC, true))
                    {
                        //we ensure here that the file downloaded will be removed if the crc doesn't match.
                        EnvironmentUtilities.RecordCrcFailedFileInCache(bean.LocalPath, "", "");
                        DiskUtilities.DeleteFileLongPath(bean.LocalPath);
                        LogUtil.Logger.Info("the File " + bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from the local repository");
                    }
                }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            this.finished = true;
            // Only the flag is set if called before StartDownLoader has created the
            // downloader.
            this.fileDownloader?.CancelDownload();
            LogUtil.Logger.Info("the downloader process was cancelled for the user");
        }

        /// <summary>
        /// SortList
        /// </summary>
        public void SortList()
        {
            // Lists with zero or one entry are left as they are.
            if (FileToDownloadBeanList.Count <= 1) return;

            // The sorted copy replaces the list, so a caller holding the old list reference does
            // not see the new order.
            ArrayList array = new ArrayList((System.Collections.ICollection)FileToDownloadBeanList);
            IComparer reverserClass = new myReverserClass();
            array.Sort(reverserClass);
            FileToDownloadBeanList = array;
            LogUtil.Logger.Info("the list was satisfactorily ordered");
        }

        /// <summary>
        /// this function allows to download one specific file
        /// </summary>
        /// <param name="bean"></param>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean != null)
            {
                // Replaces the list with a one-element array, which SortList leaves as it is.
                this.FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.progressDelegate = downDelegate;
                Reset();
                StartDownLoader();
            }
        }

        /// <summary>
        /// Unlike a direct StartDownLoader call, this clears the byte counters so SetTotalSize
        /// starts from 0.
        /// </summary>
        private void Reset()
        {
            finished = false;
            totalbytes = 0;
            downloadedbytes = 0;
        }

        /// <summary>
        /// StartDownLoader
        /// </summary>
        public void StartDownLoader()
        {
            FileToDownloadBean fileDownloadedUpdate = null;
            try
            {
                SortList();
                // Throws NotEnoughDiskSpace before any file is fetched. TotalBytes keeps growing
                // across repeated direct runs because only GeneralDownload resets it.
                SetTotalSize();
                if (Finished)
                    return;
                if (filetodownloadbeanlist != null && filetodownloadbeanlist.Count > 0)
                {
                    // One downloader serves the whole list: a first server path starting with a
                    // backslash selects the shared repository type, anything else HTTP, and every
                    // bean uses that type.
                    fileDownloader = FactoryFileDownloader.GetInstance(null, DownloaderMethod.GET, ((FileToDownloadBean)filetodownloadbeanlist[0]).ServerPath.StartsWith(@"\") ? DownloaderType.SHARED_REPOSITORY : DownloaderType.HTTP);
                    for (int i = 0; i < filetodownloadbeanlist.Count; i++)
                        try
                        {
                            fileDownloadedUpdate = filetodownloadbeanlist[i] as FileToDownloadBean;
                            // May delete a stale local file or mark the bean AlreadyDownloaded;
                            // the transfer below is started for the bean either way.
                            CacheFiles(fileDownloadedUpdate);
                            if (Finished)
                                return;
                            fileDownloader.fileToDownloadBean = fileDownloadedUpdate;

                            // Only an IndexRepositoryFileDownloader receives the authenticator and
                            // block size.
                            if (fileDownloader is IndexRepositoryFileDownloader eDownloader)
                            {
                                eDownloader.Unc = unc;
                                eDownloader.BlockSize = this.BlockSize;
                            }

                            fileDownloader.StartDownload();
                            LogUtil.Logger.Info("download file from: " + fileDownloadedUpdate.ServerPath + "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector);
                            if (Finished)
                                return;
                            CacheAfterFiles(fileDownloadedUpdate);
                            if (Finished)
                                return;
                        }

                        catch (Exception e)
                        {
                            // A failure marks only this bean Failed and the loop moves on, except
                            // for a ConnectionFailureException whose message is exactly "Unable to
                            // access local repository", which ends the run.
                            LogUtil.Logger.Error("Some errors were found in this package " + fileDownloadedUpdate.ServerPath + " " + e);
                            fileDownloadedUpdate.Status = DownloadStatus.Failed;
                            if (e is ConnectionFailureException && e.Message == "Unable to access local repository")
                                throw e;
                        }
                }
            }
            catch (Exception e)
            {
                // Any exception reaching here, including NotEnoughDiskSpace from SetTotalSize, is
                // logged and rethrown after the finally block disconnects the authenticator.
                LogUtil.Logger.Error("Some errors were found during the downloader process and it was cancelled, e:" + e.Message);
                throw e;
            }
            finally
            {
                // Runs on success, on the early returns after Cancel, and on errors alike.
                unc.Disconnect();
            }
            LogUtil.Logger.Info("the Downloader process was finished without problems");
        }
    }
}
