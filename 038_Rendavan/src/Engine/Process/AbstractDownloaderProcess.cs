/*
 * Gathers, for the current step of an update session, the files a downloader subclass should
 * fetch. GetUpdatesList reads the updates waiting in the shared session, which are the request
 * list plus any deferred updates. It picks a different file set from each update depending on the
 * session state and hands back flat arrays through its ref parameters. Subclasses report under one
 * fixed group name and need the session to have been assigned before the call.
 */
using Rendavan.Beans;
using Telrevex.FileDownloader;
using System;
using System.Collections;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;

namespace Rendavan.Engine.Process
{
    public abstract class AbstractDownloaderProcess : AbstractProcess
    {
        /// <summary>
        /// Static, so every instance of every subclass shares this one reference, read once when
        /// the type is initialized.
        /// </summary>
        protected static EnvironmentManager em = EnvironmentManager.Instance;
        protected const string GROUP_PROCESS_NAME = "DownloaderGroup";

        protected AbstractDownloaderProcess() { }

        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }

        /// <summary>
        /// On success both ref arrays are replaced with new arrays, which are empty when the
        /// session has no request list. If anything throws, the error is logged and the arrays keep
        /// whatever the caller passed in. The second array is filled only in the installation and
        /// downloading states and is empty in every other state.
        /// </summary>
        protected void GetUpdatesList(ref FileToDownloadBean[] lstFileToDownloadBean, ref UpdateToDownloadBean[] lstUpdateToDownloadBean)
        {
            try
            {
                ArrayList tempLstFilesToDownloadBean = new ArrayList();
                ArrayList tempLstUpdatesToDownloadBean = new ArrayList();
                if (session.UpdateRequest != null)
                {
                    // Copies the request list so that adding the deferred updates never changes
                    // the session's own list. Deferred updates are added whatever the state is, so
                    // every case below sees them.
                    ArrayList allStatus = new ArrayList(session.UpdateRequest);
                    // We add the deferred updates in case we are in the viewLicense state in order to download the license XML descriptors
                    if (session.DeferredUpdates != null)
                    {
                        allStatus.AddRange(session.DeferredUpdates);
                    }
                    LogUtil.Logger.Info("The current session state is-> " + session.SessionState);
                    switch (session.SessionState)
                    {
                        case Session.State.APPLICABILITY:
                            {
                                // Each element is cast to Update; an element of any other type
                                // throws and ends the whole method in the catch block.
                                foreach (Update update in allStatus)
                                {
                                    // The external files and then the app icon of each update go
                                    // into the one flat list, in that order.
                                    ArrayList tmpLstExternalFilesToDownLoadRecognized = new ArrayList();
                                    tmpLstExternalFilesToDownLoadRecognized.AddRange(update.GetExternalFiles());
                                    tmpLstExternalFilesToDownLoadRecognized.AddRange(update.GetAppIcon());
                                    tempLstFilesToDownloadBean.AddRange(tmpLstExternalFilesToDownLoadRecognized);
                                }
                                break;
                            }
                        case Session.State.CANDIDATE:
                            {
                                foreach (Update update in allStatus)
                                {
                                    ArrayList tmpLstXmlFilesToDownLoadRecognized = new ArrayList();
                                    tmpLstXmlFilesToDownLoadRecognized.AddRange(update.GetXmlDescriptorFile());
                                    tempLstFilesToDownloadBean.AddRange(tmpLstXmlFilesToDownLoadRecognized);
                                }
                                break;
                            }
                        case Session.State.INSTALLATION:
                        case Session.State.DOWNLOADING:
                            {
                                foreach (Update update in allStatus)
                                {
                                    // Each update also gets its own entry pairing its package id
                                    // with just its installer files, and the same files go into
                                    // the flat list too. With two updates of three files each, the
                                    // flat array holds six files and the second array two entries.
                                    UpdateToDownloadBean updateToDownload = new UpdateToDownloadBean();
                                    ArrayList tmpFilesToDownLoadRecognized = new ArrayList();
                                    tmpFilesToDownLoadRecognized.AddRange(update.GetInstallerFiles());
                                    tempLstFilesToDownloadBean.AddRange(tmpFilesToDownLoadRecognized);
                                    updateToDownload.packageid = update.Package.Id;
                                    // ToArray with a type throws if any element is not a
                                    // FileToDownloadBean; the catch below would then leave both
                                    // outputs untouched.
                                    updateToDownload.lstFileToDownloadBean = tmpFilesToDownLoadRecognized.ToArray(typeof(FileToDownloadBean)) as FileToDownloadBean[];
                                    tempLstUpdatesToDownloadBean.Add(updateToDownload);
                                }
                                break;
                            }
                        case Session.State.VIEW_LICENSE:
                            {
                                foreach (Update update in allStatus)
                                {
                                    ArrayList tmpLstLicenseFilesToDownLoad = new ArrayList();
                                    tmpLstLicenseFilesToDownLoad.AddRange(update.GetLicenseFiles());
                                    tempLstFilesToDownloadBean.AddRange(tmpLstLicenseFilesToDownLoad);
                                }
                                break;
                            }
                        case Session.State.VIEW_README:
                            {
                                foreach (Update update in allStatus)
                                {
                                    ArrayList tmpLstReadmeFilesToDownLoad = new ArrayList();
                                    tmpLstReadmeFilesToDownLoad.AddRange(update.GetReadmeFiles());
                                    tempLstFilesToDownloadBean.AddRange(tmpLstReadmeFilesToDownLoad);
                                }
                                break;
                            }
                        // An unknown state only logs; both outputs are still assigned, as empty
                        // arrays.
                        default:
                            {
                                LogUtil.Logger.Error("Not a valid status was received");
                                break;
                            }
                    }
                }
                lstFileToDownloadBean = tempLstFilesToDownloadBean.ToArray(typeof(FileToDownloadBean)) as FileToDownloadBean[];
                lstUpdateToDownloadBean = tempLstUpdatesToDownloadBean.ToArray(typeof(UpdateToDownloadBean)) as UpdateToDownloadBean[];       
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception : " + e.ToString());
            }
        }
    }
}
