using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Rendavan.Sdk.Event;
using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;
using Telrevex.UNC_Authenticator;
using Telrevex.UNCObject;
using Evritra.VantageService.Utilities;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// AbstractDowloaderProcess implementation which contains all the logic needed to carry out the download of updates list 
    /// that are hosted in Index repositories(Local or Share).
    /// </summary>
    public class IndexRepositoryDownloaderProcess : AbstractDownloaderProcess
    {
        private IndexRepositoryDownloader downloader;
        private const string PROCESS_NAME = "IndexRepositoryDownloaderProcess";
        private String strRepLocation;
        private IList localList = new ArrayList();
		private IList helpCenterList = new ArrayList();
        private IList shareList = new ArrayList();

        public IndexRepositoryDownloaderProcess()
        {
            downloader = new IndexRepositoryDownloader();
        }

        public IndexRepositoryDownloaderProcess(String strLocation)
        {
            this.strRepLocation = strLocation;
            downloader = new IndexRepositoryDownloader();
        }
        /// <summary>
        /// The number of bytes must be downloaded.
        /// </summary>
        public long TotalBytes
        {
            get { return downloader.TotalBytes; }
        }
        /// <summary>
        /// The number of bytes downloaded for downloader.
        /// </summary>
        public long DownloadedBytes
        {
            get { return downloader.DownloadedBytes; }
        }

        /// <summary>
        /// The number of bytes missing to download.
        /// </summary>
        public long RemainingBytes
        {
            get { return downloader.RemainingBytes; }
        }

        /// <summary>
        /// Event the represent the process of downloading updates.
        /// </summary>
        
        public override Rendavan.Sdk.Event.IEvent progress
        {
            get
            {
                return new CommonProcessEvent() { Progress = this.downloader.Progress, ProcessName = processName, GroupProcessName = this.GroupProcessName };
            }
        }

		/// <summary>
		/// Sets the current Keyprocesslogger in IndexRepository.
		/// </summary>
		private void SetKeyProcessLogger()
		{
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
			SetKeyProcessLogger();
			FileToDownloadBean[] packages_infoBean;
			UpdateToDownloadBean[] updateToDownloadBean;

            // Check the urls from packages. If the package are hosted by http use this process.
            if ((session.UpdateRequest != null) && (session.UpdateRequest.Count > 0))
            {
                // Mirror of the HTTPS process: only the first update decides, and an HTTP
                // ServerURL hands the work to the HTTPS process.
                Rendavan.Beans.Update update = (new System.Collections.ArrayList(session.UpdateRequest))[0] as Rendavan.Beans.Update;
                if (update != null)
                {
                    if ((update.ServerURL != null) && (update.ServerURL.ToUpper().StartsWith("HTTP")))
                    {
                        throw new HostedRepositoryException("The packages are hosted by Northwind, exit the IndexRepositoryDownloaderProcess.");
                    }
                }
            }

            packages_infoBean = null;
            updateToDownloadBean = null;
            GetUpdatesList(ref packages_infoBean, ref updateToDownloadBean);
            downloader.FileToDownloadBeanList = packages_infoBean;

            // In APPLICABILITY files are split by location: UNC paths starting with two
            // backslashes, HTTP URLs, and everything else as local.
            if (session.SessionState == Session.State.APPLICABILITY && downloader.FileToDownloadBeanList != null)
            {
                foreach (FileToDownloadBean f in downloader.FileToDownloadBeanList)
                {
                    // RepositoryLocation must be non-null here; a null value throws from
                    // StartsWith.
                    if (f.RepositoryLocation.StartsWith(@"\\"))
                    {
                        this.shareList.Add(f);                        
                    }
					else if (f.RepositoryLocation.ToLower().StartsWith("http"))
					{
						this.helpCenterList.Add(f);                        
					}
                    else
                    {
                        this.localList.Add(f);
                    }
                }
            }
            downloader.Authenticator = new Rendavan.UNC_Authenticator.RendavanUNCAuthenticator();
            try
            {
                // A missing or non-numeric block size throws from Int32.Parse and is logged,
                // leaving the downloader default.
                downloader.BlockSize = Int32.Parse(em.LocalRepositoryBlockSize);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads, e:" + e.Message);
            }
        }
        /// <summary>
        /// Overridden by child classes to define the tasks to carry out once the
        /// process has finished.
        /// </summary>
        public override void PostProcess()
        {

            session.UpdateResponse = session.UpdateRequest;
            LogUtil.Logger.Info("UpdateResponse has the results of UpdateRequest in PostProcess");
        }

        /// <summary>
        /// Implements how the process operates.
        /// The process start when the user provide some packages in the package.xml.
        /// </summary>
        public override void Start()
        {
            // Groups run in the order local, HTTP, share, each replacing the downloader's file
            // list before starting.
            if (session.SessionState == Session.State.APPLICABILITY)
            {
                if (this.localList != null && this.localList.Count > 0)
                {
                    // Local and HTTP sources must not use the share connection, so the flag is
                    // cleared before each.
                    UNCAuthenticator.ConnectFromConnector = false;
                    downloader.FileToDownloadBeanList = this.localList;
                    downloader.StartDownLoader();
                }

				if (this.helpCenterList != null && this.helpCenterList.Count > 0)
				{
					UNCAuthenticator.ConnectFromConnector = false;
					downloader.FileToDownloadBeanList = this.helpCenterList;
					downloader.StartDownLoader();
				}


                if (this.shareList != null && this.shareList.Count > 0)
                {
                    // Only the first share entry is mapped; all share files are assumed to be
                    // reachable through that one connection.
                    Connector uncConnector = UNCAuthenticator.UNCConnector;
                    uncConnector.DoEvent(UNCAction.MapTo, ((FileToDownloadBean)this.shareList[0]).RepositoryLocation);
                    // If mapping fails the download still runs, just without the connector-based
                    // connection.
                    if (((GeneralStatus)uncConnector.Current).IsSuccess)
                    {
                        UNCAuthenticator.ConnectFromConnector = true;
                    }
                    else
                    {
                        UNCAuthenticator.ConnectFromConnector = false;
                    }
                    downloader.FileToDownloadBeanList = this.shareList;
                    downloader.StartDownLoader();
                }
            }
            else if (downloader.FileToDownloadBeanList != null && downloader.FileToDownloadBeanList.Count != 0)
            {
                LogUtil.Logger.Info("Starting Process IndexRepositoryDownloader");
                downloader.StartDownLoader();
                // Only this non-APPLICABILITY path checks Finished afterwards and turns it into
                // UserCancelException.
                IsFinished();
            }
        }
        /// <summary>
        /// Stops the carried out process.
        /// </summary>
        public override void Cancel()
        {
            LogUtil.Logger.Info("The Downloading was cancelled ");
            downloader.Cancel();
        }

        /// <summary>
        /// Ensures that the process does not continue to carry out actions after
        /// having been cancelled.
        /// </summary>
        public void IsFinished()
        {
            if (downloader.Finished)
            {
                throw new UserCancelException();
            }
        }

        /// <summary>
        /// The process' name.
        /// </summary>
        public override string processName
        {
            get { return PROCESS_NAME; }
        }
    }
}
