using System;
using System.Collections;
using System.Linq;
using Rendavan.Sdk.Event;

using Telrevex.FileDownloader;
using Evritra.VantageService.Utilities;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// AbstractDownloaderProcess implementation which contains all the logic needed to carry out the download of updates list 
	/// that are hosted in helpcenter repositories.
	/// </summary>
	public class HttpsFileDownloaderProcess : AbstractDownloaderProcess
	{
		/// <summary>
		/// The downloader is created on first read and kept; this process itself uses only
		/// httpsFiledownloader below.
		/// </summary>
		private IGeneralDownloader idownloader = null;
		protected IGeneralDownloader Downloader {
			get {
				if (idownloader == null)
				{
					idownloader = new Rendavan.FileDownloader.GeneralDownloader();
				}
				return idownloader;
			} 
		}        
		
		private HttpsFileDownloader httpsFiledownloader;
		private const string PROCESS_NAME = "HttpsFileDownloaderProcess";
		private bool cancelled = false;
		private FactoryFileDownloader.Download_Type downloadType = FactoryFileDownloader.Download_Type.None;

        /// <summary>
        /// Constructor that receive the kind of download strategy that HttpsFiledownloader will follow.  
        /// </summary>
        /// <param name="type">the kind of download strategy.</param>
        public HttpsFileDownloaderProcess(FactoryFileDownloader.Download_Type type = FactoryFileDownloader.Download_Type.None)
		{
			// Created here so the null checks in the properties below always find an instance for
			// this process's lifetime.
			this.httpsFiledownloader = new HttpsFileDownloader();
			this.DownloadType = type;
		}

		/// <summary>
		/// The kind of Download.
		/// </summary>
		public FactoryFileDownloader.Download_Type DownloadType
		{
			get { return this.downloadType;  }
			set { this.downloadType = value; }
		}
		/// <summary>
		/// The number of files downloaded.
		/// The other packages are from repositories different to HelpCenter.
		/// </summary>
		public int DownloadFileCount {
			get {
				int result = 0;
				
				if (httpsFiledownloader != null)
				{
					result = httpsFiledownloader.DownloadFileCount;
				}

				return result;
			}
		}
		
		/// <summary>
		/// The number of bytes must be downloaded.
		/// </summary>
		private long TotalBytes {
			get {
				long result = 0;
				
				if (httpsFiledownloader != null)
				{
					result = httpsFiledownloader.TotalBytes;
				}

				return result;
			}
		}

		/// <summary>
		/// The number of updates to download.
		/// The other packages from diferent repositories are not download in this process.
		/// </summary>
		private int TotalUpdatesToDownload {
			get {
				int result = 0;
				
				if (httpsFiledownloader != null)
				{
					result = httpsFiledownloader.TotalUpdatesToDownload;
				}

				return result;
			}
		}
		
		/// <summary>
		/// The number of bytes downloaded for downloader.
		/// </summary>
		private long DownloadedBytes {
			get  {
				long result = 0;
				
				if (httpsFiledownloader != null)
				{
					result = httpsFiledownloader.DownloadedBytes;
				}

				return result;
			}
		}

		/// <summary>
		/// Event the represent the process of downloading updates.
		/// </summary>
		public override IEvent progress {
			get {
				IEvent progress = null;
				if (httpsFiledownloader != null)
				{
					DownloadProcessEvent pEvent = new DownloadProcessEvent();
					
					pEvent.BytesDownloaded = DownloadedBytes;
					// Remaining bytes is derived, e.g. 1000 total and 250 downloaded gives 750
					// remaining.
					pEvent.BytesRemainig   = TotalBytes - DownloadedBytes;
					pEvent.TotalUpdatesToDownload = TotalUpdatesToDownload;
					
					pEvent.ProcessName      = this.processName;	
					pEvent.GroupProcessName = GroupProcessName;
					
					if (httpsFiledownloader != null)
					{
						pEvent.Progress = this.httpsFiledownloader.Progress;
					}
					else
					{
						pEvent.Progress = 0;
					}
					
					pEvent.TotalBytesToDownload = TotalBytes;
					
					progress = pEvent;
				}
				
				return progress;
			}
		}

        /// <summary>
        /// Set the current KeyProcess Info in the KeyProcesslogger.
        /// </summary>
        private void SetKeyProcessInfo()
        {
            // Only the CANDIDATE and APPLICABILITY states set a sub-phase; any other state leaves
            // the current one unchanged.
            switch (session.SessionState)
            {
                case Session.State.CANDIDATE:
                    Rendavan.Util.KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(Rendavan.Util.UpdateSubPhase.DownloadingPackagesDescriptionFiles);
                    break;
                case Session.State.APPLICABILITY:
                    Rendavan.Util.KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(Rendavan.Util.UpdateSubPhase.DownloadingPackagesExternalFiles); 
                    break;
            }
        }

        /// <summary>
        /// Overridden by child classes to define what tasks are to be done
        /// at the beginning of the process.
        /// </summary>
        public override void PreProcess()
		{
            SetKeyProcessInfo();
            FileToDownloadBean[] fileToDownloadBean;
			UpdateToDownloadBean[] updateToDownloadBean;

            // Check the urls from packages. If the package are hosted by helpcenter use this process.
            if ((session.UpdateRequest != null) && (session.UpdateRequest.Count > 0))
			{
			    // Only the first requested update decides the routing, so a mixed list is handled
			    // wholly by whichever process matches that first entry.
			    Rendavan.Beans.Update update = (new System.Collections.ArrayList(session.UpdateRequest))[0] as Rendavan.Beans.Update;
			    if (update != null)
			    {
			        // A null ServerURL does not exclude this process; only a non-HTTP URL does,
			        // and the exception lets the local repository process take over.
			        if ((update.ServerURL != null) && (!update.ServerURL.ToUpper().StartsWith("HTTP")))
			        {
			            throw new HostedRepositoryException("The packages are hosted by Local, exit the HttpsFileDownloaderProcess.");
			        }
			    }
			}
            
			fileToDownloadBean = null;
			updateToDownloadBean = null;
			// Both arrays start null and are filled by reference; only the file list is handed to
			// the downloader.
			GetUpdatesList(ref fileToDownloadBean, ref updateToDownloadBean);
            httpsFiledownloader.FileToDownloadBeanList = fileToDownloadBean;

            
            // Cancel may arrive from another thread at any point, so the flag is checked between
            // steps and raises UserCancelException.
            IsProcessCancelled();
			httpsFiledownloader.ConnectionSettingsHandler = (Telrevex.ConnectionSettings.IConnectionSettings)new Rendavan.ConnectionSettings.ConnectionSettings();			            
			IsProcessCancelled();

			// Failures reading Environment Manager values are logged and the downloader keeps its
			// defaults for any value not yet assigned.
			try
			{
				httpsFiledownloader.Certificates = em.HTTPSPackageDomains;
                httpsFiledownloader.BlockSize    = em.HTTPSPackageBlockSize;
                // Up to 2 retries with a 5 wait between attempts, whatever the environment
                // settings say.
                httpsFiledownloader.RetryLimit   = 2;
                httpsFiledownloader.RetryWaitTime = 5;

                string userAgent = em.HTTPCustomHeader;
				// An empty or null header keeps the downloader's own user agent.
				if ((userAgent != null) && (userAgent != string.Empty))
				{
					httpsFiledownloader.UserAgent = userAgent;
				}
			}
			catch (Exception e)
			{
				LogUtil.Logger.Error("An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads, e:" + e.Message);
			}
			IsProcessCancelled();
		}

		/// <summary>
		/// Overridden by child classes to define the tasks to carry out once the
		/// process has finished.
		/// </summary>
		public override void PostProcess()
		{	
			IsProcessCancelled();
   			// The request list is passed through unchanged as the response.
   			session.UpdateResponse = session.UpdateRequest;
			IsProcessCancelled();
		}

		/// <summary>
		/// Implements how the process operates.
		/// The process start when the user provide some packages in the package.xml.
		/// </summary>
		public override void Start()
		{
			IsProcessCancelled();
            // A null file list means there is nothing to fetch, so no download is started.
            if (httpsFiledownloader.FileToDownloadBeanList != null)
            {
               httpsFiledownloader.StartDownloadProcess();
			}
			IsProcessCancelled();
		}

		private void IsProcessCancelled()
		{
			if (cancelled)
			{
				throw new UserCancelException("DownloaderProcess has been cancelled");
			}
		}

		/// <summary>
		/// Stops the carried out process.
		/// </summary>
		public override void Cancel()
		{
			// The flag is set before the downloader is stopped so the next IsProcessCancelled
			// check throws even if Cancel on the downloader fails.
			this.cancelled  = true;
			httpsFiledownloader.Cancel();
		}
		/// <summary>
		/// The process' name.
		/// </summary>
		public override string processName {
			get {
				return PROCESS_NAME;
			}
		}
		/// <summary>
		/// Console helper that polls progress every 500 ms until it reaches 100 and then blocks on
		/// console input.
		/// </summary>
		class ProgressClass
		{
			public ProgressClass(HttpsFileDownloaderProcess downloader)
			{
				
				try
				{
					int lastPorcent = 0;
					if( (downloader != null) && (downloader.progress != null) )
					{
						while( (lastPorcent = downloader.progress.Progress)  < 100 )
						{
							Console.WriteLine("Progress: " + lastPorcent.ToString());
							System.Threading.Thread.Sleep(500);
						}
					}
				}
				catch (System.Exception)
				{
					Console.ReadLine();
				}
				
				
				
				Console.WriteLine("Fuera del while");
				Console.ReadLine();
			}
		}
    }
}
