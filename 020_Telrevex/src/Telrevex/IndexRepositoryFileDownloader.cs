/*
 * Copies one repository file, described by the assigned FileToDownloadBean, from a server path to
 * a local path, either by reading the share directly through file streams or by handing the bean
 * to the shared UNC connector. StartDownload picks the route from the static
 * UNCAuthenticator.ConnectFromConnector flag. Both routes log errors and mark the bean Failed
 * instead of throwing, except that the direct route rethrows one ConnectionFailureException case.
 * CancelDownload sets a flag that both routes check, and DownloadedBytes accumulates across calls
 * on the same instance.
 */
using System;
using Evritra.VantageService.Utilities;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Telrevex.UNCObject;
using Telrevex.ConnectionSettings;
using DownloadStatus = Telrevex.FileDownloader.DownloadStatus;

namespace Telrevex
{
   public class IndexRepositoryFileDownloader : IFileDownloader
   {

      /// <summary>
      /// Number of bytes requested per ReadBytes call in the direct copy; BlockSize can replace it
      /// but cannot read it back.
      /// </summary>
      private int blockSize = 8092;
      private IUncAuthenticator unc;
      /// <summary>
      /// Set only by CancelDownload and never cleared in this class, so once set, every later
      /// download on this instance stops early.
      /// </summary>
      private bool finished = false;
      public IUncAuthenticator Unc { set { this.unc = value; } get { return unc; } }
      public int BlockSize { set { blockSize = value; } }


      public FileToDownloadBean fileToDownloadBean { private get; set; }
      public long TotalBytes { get; set; }
      public long DownloadedBytes { get; private set; }
      public int ResponseStatus { get; private set; }
      public ConnectionSettingsBean connectionSettingsBean { private get; set; }
      /// <summary>
      /// Empty body: this class never invokes a progress callback.
      /// </summary>
      public void SetDownloadDelegate(downloadingDelegate downDelegate)
      {
      }

      public void StartDownload()
      {
         FileToDownloadBean fileBean = this.fileToDownloadBean;
         // With no bean assigned, nothing happens and no status is changed.
         if (fileBean == null)
            return;

         if (UNCAuthenticator.ConnectFromConnector)
         {
            // Download via connector
            this.DownloadViaConnector(fileBean);
         }
         else
         {
            // Use the current way
            this.DirectDownload(fileBean);
         }

      }

      /// <summary>
      ///  Start the download of the current file
      /// </summary>
      private void DirectDownload(FileToDownloadBean bean)
      {
         long downloadedByteSum = 0;
         FileStream localFile = null;
         FileStream serverFile = null;
         BinaryWriter bw = null;
         BinaryReader br = null;

         //If it was previously downloaded, no need to check
         if (bean.Status == DownloadStatus.AlreadyDownloaded)
            return;

         try
         {
            // When the server folder is not visible, any existing UNC session is dropped and a new
            // one is opened on that folder, so Unc must be set before this point.
            if (!Directory.Exists(Path.GetDirectoryName(bean.ServerPath)))
            {
               this.unc.Disconnect();
               LogUtil.Logger.Info("Starting to connect to: " + bean.ServerPath);
               this.unc.Connect(Path.GetDirectoryName(bean.ServerPath));
            }

            // A missing server file becomes an ordinary exception that is caught below and marks
            // the bean Failed.
            if (!File.Exists(bean.ServerPath))
               throw new Exception("the file does not exist int the server path");

            if (!Directory.Exists(Path.GetDirectoryName(bean.LocalPath)))
            {
               Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
            }

            // CreateNew throws if the local file already exists, so a leftover local file also
            // ends in the Failed status rather than being overwritten.
            localFile = new FileStream(bean.LocalPath, FileMode.CreateNew);
            bw = new BinaryWriter(localFile);

            serverFile = new FileStream(bean.ServerPath, FileMode.Open, FileAccess.Read);
            br = new BinaryReader(serverFile);

            // ReadBytes returns fewer bytes at the tail and an empty array at end of stream, which
            // ends the loop. For a 20000-byte file with the default block size, the reads return
            // 8092, 8092, 3816 and then 0 bytes, adding 20000 to DownloadedBytes.
            byte[] data = br.ReadBytes(this.blockSize);
            // Cancellation is checked once per block, so up to one more block can be written after
            // CancelDownload is called.
            while ((data.Length != 0) && (!this.finished))
            {
               bw.Write(data);
               this.DownloadedBytes += data.Length;
               downloadedByteSum += data.Length;
               data = br.ReadBytes(this.blockSize);
            }
            // After cancellation it returns without the completion log and without changing the
            // bean's status; the finally block still closes the streams, and the partial local
            // file stays on disk.
            if (this.finished)
               return;
            LogUtil.Logger.Info("the File to download is completed: " + bean.ServerPath);
         }
         catch (Exception ex)
         {
            LogUtil.Logger.Error("the file did not download, some error were found, e:" + ex.Message);

            bean.Status = DownloadStatus.Failed;
            // Only a ConnectionFailureException with exactly this message reaches the caller, and
            // the status is already Failed by then; every other error is swallowed here.
            if (ex is ConnectionFailureException && ex.Message == "Unable to access local repository")
               throw;
         }
         finally
         {
            // Each stream is closed only if it was created, so a failure part-way through still
            // releases whatever was opened.
            if (bw != null)
               bw.Close();
            if (serverFile != null)
               serverFile.Close();
            if (localFile != null)
               localFile.Close();
            if (br != null)
               br.Close();
         }
      }

      /// <summary>
      /// Check if the file exists in the remote path
      /// </summary>
      /// <param name="filePath"></param>
      /// <returns></returns>
      private bool IsFileExist(string filePath)
      {
         bool isExistFile = false;
         Connector connector = UNCAuthenticator.UNCConnector;
         if (connector != null)
         {
            connector.DoEvent(UNCAction.IsFileExist, filePath);
            // The answer is read from the connector's Current after DoEvent; a missing connector,
            // or a Current that is not a GeneralStatus, counts as false.
            isExistFile = (connector.Current as GeneralStatus)?.IsSuccess ?? false;
            LogUtil.Logger.Info("check file: " + filePath + "from connector is: " + isExistFile.ToString());
         }

         return isExistFile;
      }

      private bool IsFolderExist(string filePath)
      {
         bool isExistFile = false;

         Connector connector = UNCAuthenticator.UNCConnector;
         if (connector != null)
         {
            connector.DoEvent(UNCAction.IsFolderExist, filePath);
            isExistFile = (connector.Current as GeneralStatus)?.IsSuccess ?? false;
            LogUtil.Logger.Info("check folder: " + filePath + "from connector is: " + isExistFile.ToString());
         }

         return isExistFile;
      }

      private void DownloadViaConnector(FileToDownloadBean bean)
      {
         try
         {
            // With no connector, both existence checks return false, so this route then fails at
            // the folder check. Unlike the direct route, a bean already marked AlreadyDownloaded
            // is not skipped here.
            if (!IsFolderExist(Path.GetDirectoryName(bean.ServerPath)))
            {
               LogUtil.Logger.Info("Starting to connect to: " + bean.ServerPath);
               throw new Exception("the folder does not exist int the server path");
            }

            if (!IsFileExist(bean.ServerPath))
               throw new Exception("the file does not exist int the server path");

            if (!Directory.Exists(Path.GetDirectoryName(bean.LocalPath)))
            {
               Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
            }

            // Cancellation is honoured only before the transfer starts; the cancelled flag passed
            // to the connector is a fresh local and is not linked to the finished flag.
            if (this.finished)
               return;

            Connector connector = UNCAuthenticator.UNCConnector;
            if (connector != null)
            {
               //When the connector is startup, this is the only required action when downloading files.
               bool cancelled = false;
               connector.DoEventDownloadBean(bean, ref cancelled, null);
               // Current is cast to UNCObject.DownloadStatus, a different type from the
               // DownloadStatus alias used for bean.Status; if the cast fails, 0 is added. With no
               // connector the completion message is still logged.
               this.DownloadedBytes += (connector.Current as UNCObject.DownloadStatus)?.DownloadSize ?? 0;
            }

            LogUtil.Logger.Info("the File to download is completed: " + bean.ServerPath);
         }
         catch (Exception ex)
         {
            LogUtil.Logger.Error("the file did not download, some error were found, e:" + ex.Message);
            // Every failure on this route is swallowed after marking the bean Failed; nothing is
            // rethrown.
            bean.Status = DownloadStatus.Failed;
         }
      }

      /// <summary>
      /// Cancels the download of the current file
      /// </summary>
      public void CancelDownload()
      {
         this.finished = true;
         LogUtil.Logger.Info("the downloader process was cancelled for the user");
      }

   }
}
