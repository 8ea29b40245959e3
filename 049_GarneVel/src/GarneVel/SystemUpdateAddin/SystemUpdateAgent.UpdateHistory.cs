/*
 * Answers system-update contract requests. It counts pending critical updates, either after a
 * fresh remote check or from the SDK's cached status lists, and builds update-history lists from
 * two sources: the history recorder or the SDK's status lists. It also reports the last scan time,
 * last install time and next scheduled scan, reads the ignored-update list from an XML file and
 * measures free disk space. Every public method builds its response object first and catches
 * exceptions, so callers get a partly filled response instead of an exception. State is shared
 * through singletons such as SuSdk, DataBase and NlsResources, through the static
 * MetricEventFactory launch mode and through static flags on the partial class.
 */
using Modern = Evritra.Modern;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate;
using static GarneVel.RpcClient;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Nls;
using Rendavan.Sdk;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using static Rendavan.Util.MetricEventFactory;
using static Rendavan.Util.MetricEventFactory.Constants;
using Telrevex.FileDownloader;
using Telrevex.Util.Enum;
using Telrevex.XmlPackageProcessor;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Returns how many critical updates are pending and their details. A critical update is
        /// counted only when its co-requisites don't rule it out. With RetrievalMethod
        /// "ForceRefresh" it runs a remote check; any other value, including null, reads the SDK's
        /// cached NEW, AVAILABLE and INSTALLED lists. Status ends as Success, "NeverChecked" or
        /// Failure, or stays unset on some early paths.
        /// </summary>
        public async Task<Modern.Contracts.SystemOptimization.SystemUpdate.CriticalUpdateNumberResponse> GetCriticalUpdateNumber(CriticalUpdateRequest requestXml)
        {
            // Created before the try so that every return path, including the catch, hands back
            // this same object; fields not yet assigned keep their defaults.
            Modern.Contracts.SystemOptimization.SystemUpdate.CriticalUpdateNumberResponse  response = new Modern.Contracts.SystemOptimization.SystemUpdate.CriticalUpdateNumberResponse ();
            Evritra.VantageService.Utilities.LogUtil.Logger.Info(string
                .Format("GetCriticalUpdateNumber.\r\n" ));
            try

            {
                // A null request returns the empty response with no Status, count or list set.
                if (requestXml == null)
                {
                    return response;
                }
                var db = DataBase.Instance;
                var sdk = SuSdk.Instance;
                // Only the presence of a language value matters; the UI language is taken from the
                // current user, not from requestXml.Language.
                if (requestXml.Language != null)
                {
                    NlsResources.Instance.PluginLanguage = GetCurrentUserLanguage();
                }

                List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation> criticalUpdateInfoList = new List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation>();
                bool forceRefresh = false;
                // The comparison is exact and case-sensitive, so "forcerefresh" falls through to
                // the cached path.
                if (requestXml.RetrievalMethod != null && requestXml.RetrievalMethod == "ForceRefresh")
                {
                    forceRefresh = true;
                }
                // Incremented together with each criticalUpdateInfoList.Add, so it always equals
                // that list's count.
                int countOfCriticalUpdatesPickList = 0;

                if (forceRefresh)
                {
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info(string
                      .Format("GetCriticalUpdateNumber,check for update.\r\n" ));
                      
                    // MetricEventFactory.LaunchMode is static and is not restored afterwards, so
                    // it stays "LESUI" for later metric events in the process.
                    Constants.Trigger launchType = Constants.Trigger.LESUI;
                    MetricEventFactory.LaunchMode = launchType.ToString();
                    var updateRequest = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformationRequest() ;
                    // The remote check always asks for English, whatever language the request
                    // carried.
                    updateRequest.Language = "en";
                    // Awaits the full available-updates retrieval as an automatic check; the null
                    // second argument means no intermediate-response callback is passed.
                    Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformationResponse remoteUpdates =
                    await SystemUpdate_GetAvailableUpdates(updateRequest, null
                        , ExecuteType.AutoCheck);

                    SuSdk suSdk = SuSdk.Instance;
                    suSdk.GetUpdatesByStatus(UpdateStatus.INSTALLED);
                       
                    // If the remote check returns no updates, nothing below runs: Status,
                    // CriticalUpdateNumber and UpdateInfo stay at their defaults rather than
                    // reporting Success with zero.
                    if (remoteUpdates.UpdateInfo != null && remoteUpdates.UpdateInfo.Length > 0)
                    {
                        var remoteUpdatesList = remoteUpdates.UpdateInfo.ToList();
                        Evritra.VantageService.Utilities.LogUtil.Logger.Info(string
                      .Format("GetCriticalUpdateNumber.cheachge\r"));
                        // Severity is compared as a string against the enum name "CRITICAL". The
                        // query is lazy, so Count() and the foreach each enumerate it again.
                        var countOfCriticalUpdates = (from e in remoteUpdatesList.ToList() where e.PackageSeverity == SeverityType.CRITICAL.ToString() select e);

                        if (countOfCriticalUpdates != null && countOfCriticalUpdates.Count() > 0)
                        {
                            foreach (var item in countOfCriticalUpdates)
                            {
                                // Stays true unless a listed co-requisite is found in the remote
                                // results with a non-critical severity. Example: CoreqPackageID
                                // "A,B" with A critical and B absent from the results is counted;
                                // if B is present and not critical, the update is dropped.
                                bool isCriticalCoreq = true;
                                if (!string.IsNullOrEmpty(item.CoreqPackageID) && item.CoreqPackageID != "")
                                {
                                    // Split on bare commas with no trimming, so an ID written with
                                    // a leading space would not match any PackageID below.
                                    var coreqIDs = item.CoreqPackageID.Split(',');
                                    for (int j = 0; j < coreqIDs.Length; j++)
                                    {
                                        string CoreqPID = coreqIDs[j];
                                        // Looks up the co-requisite in the whole remote array, not
                                        // just the critical subset, so that a non-critical
                                        // co-requisite can be detected.
                                        var coreqPackageInfo = remoteUpdates.UpdateInfo.FirstOrDefault(e => e.PackageID == CoreqPID);
                                        if (coreqPackageInfo != null)
                                        {
                                            if (coreqPackageInfo.PackageSeverity != SeverityType.CRITICAL.ToString())
                                            {
                                                isCriticalCoreq = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (isCriticalCoreq)
                                {
                                    countOfCriticalUpdatesPickList++;
                                    criticalUpdateInfoList.Add(item);
                                }
                            }
                        }
                        // Success is reported even when every critical update was filtered out,
                        // giving count "0" and an empty array.
                        response.Status = Result.Success.ToString();
                        response.CriticalUpdateNumber = countOfCriticalUpdatesPickList.ToString();
                        response.UpdateInfo = criticalUpdateInfoList.ToArray();
                    }
                } else
                {
                    // Cached path: works only from statuses the SDK already holds and makes no
                    // remote call.
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("GetCriticalUpdateNumber,UseCachedValue.\r\n{0}",DateTime.Now));
                    // The NEW list is used only for the "never checked" test below; critical
                    // updates are taken from the AVAILABLE list alone.
                    var availableUpdates = sdk.GetUpdatesByStatus(UpdateStatus.NEW);
                    var availableUpdatesWithDependency = sdk.GetUpdatesByStatus(UpdateStatus.AVAILABLE);
                    CoreqProcessor cp = new CoreqProcessor();
                    var installedUpdates = sdk.GetUpdatesByStatus(UpdateStatus.INSTALLED);
                    // The AVAILABLE list is replaced by the result of the dependency check before
                    // any critical filtering.
                    availableUpdatesWithDependency = cp.DependPackageCheck(availableUpdatesWithDependency);
                    // Only when both lists are empty is the machine reported as never checked. A
                    // non-empty NEW list with an empty AVAILABLE list gives Success with "0"
                    // instead.
                    if (availableUpdates.Length == 0 && availableUpdatesWithDependency.Length == 0)
                    {
                        response.Status = "NeverChecked";
                        response.CriticalUpdateNumber = "0";
                        return response;
                    }
                    // Filters on the enum value of Package.Severity, unlike the string comparison
                    // used on the refresh path.
                    var countOfCriticalUpdates = (from e in availableUpdatesWithDependency where e.Package.Severity.Type == SeverityType.CRITICAL select e);
                    if (countOfCriticalUpdates != null && countOfCriticalUpdates.Count()>0)
                    {
                        foreach (var updt in countOfCriticalUpdates)
                        {
                            // An update whose package ID already appears among installed updates
                            // is skipped, because it is no longer pending.
                            Update installedUpdate = installedUpdates.ToList().FirstOrDefault(e => e.Package.Id == updt.Package.Id);
                            if (installedUpdate==null)
                            {
                                // Here a co-requisite blocks the update only if it is both not
                                // installed and not critical. Example: an installed non-critical
                                // co-requisite keeps the update; an uninstalled co-requisite with
                                // recommended severity drops it.
                                bool isCriticalCoreq = true;

                                if (updt.Detector != null && updt.Detector.CoreqUpdates != null && updt.Detector.CoreqUpdates.Count() > 0)
                                {
                                    foreach (var item in updt.Detector.CoreqUpdates)
                                    {
                                        if ((installedUpdates.ToList().FirstOrDefault(e => e.Package.Id == item.Package.Id) == null) && item.Package.Severity.Type != SeverityType.CRITICAL)
                                        {
                                            isCriticalCoreq = false;
                                            break;
                                        }
                                    }
                                }

                                if (installedUpdate == null)
                                {
                                    if (isCriticalCoreq)
                                    {
                                        countOfCriticalUpdatesPickList++;
                                        Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation info = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation();
                                        // Replaces the object built on the line above with the
                                        // fully mapped contract item.
                                        info = setCriticalUpdateInfo(updt);
                                        criticalUpdateInfoList.Add(info);
                                    }
                                }
                            }
                        }
                    }
                    // Reached whenever at least one of the two cached lists is non-empty, even if
                    // no critical update survived the filters.
                    response.Status = Result.Success.ToString();
                    response.CriticalUpdateNumber = countOfCriticalUpdatesPickList.ToString();
                    response.UpdateInfo = criticalUpdateInfoList.ToArray();

                }               
            }
            catch (Exception e)
            {
                // Logs the request and the exception and marks Failure; any count or list already
                // assigned stays in the response.
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Exception while handling Get-CriticalUpdateNumber contract request.\r\n{0}\r\n exception info:{1}", requestXml, e.ToString()));
                response.Status = Result.Failure.ToString();
            }
            return response;
        }

        /// <summary>
        /// Maps an SDK Update to the contract UpdateInformation used in the cached path.
        /// Co-requisite IDs are joined with commas, the same separator the refresh path splits on.
        /// </summary>
        private Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation setCriticalUpdateInfo(Update updt)
        {
            Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation coreqPackage = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation();
            coreqPackage.PackageID = updt.Id;
            // Stays empty when there is no detector or co-requisite array.
            coreqPackage.CoreqPackageID = ""; 
            if (updt.Detector != null && updt.Detector.CoreqUpdates != null)
            {
                string CoreqpackageIDString = string.Empty;
                // Appends each ID with a trailing comma, and the block below cuts the last one.
                // Example: IDs "P1" and "P2" give "P1,P2," and then "P1,P2"; an empty array leaves
                // an empty string.
                for (int i = 0; i < updt.Detector.CoreqUpdates.Length; i++)
                {
                    CoreqpackageIDString += updt.Detector.CoreqUpdates[i].Id + ",";
                }
                if (CoreqpackageIDString.Length > 0)
                {
                    CoreqpackageIDString = CoreqpackageIDString.Substring(0, CoreqpackageIDString.Length - 1);
                }
                coreqPackage.CoreqPackageID = CoreqpackageIDString;
            }

            coreqPackage.PackageName = updt.Package.Name;
            coreqPackage.PackageDesc = updt.Title;
            coreqPackage.PackageVersion = updt.Package.Version;
            coreqPackage.CurrentInstalledVersion = updt.Package.InstalledVersion;
            var time = updt.Package.ReleaseDate.Date;
            // Builds year-month-day by hand with two-digit month and day, so month 3 and day 7
            // become "-03-07"; the time part of the release date is dropped.
            coreqPackage.PackageReleaseDate = time.Year + "-" + time.Month.ToString("00") + "-" + time.Day.ToString("00");
            coreqPackage.PackageVendor = updt.Package.Vendor.VendorValue;
            // Package type, severity and reboot type are optional; when missing, the matching
            // contract fields stay null.
            if (updt.Package.PackageType != null)
            {
                coreqPackage.PackageType = updt.Package.PackageType.Type.ToString();
            }
            if (updt.Package.Severity != null)
            {
                coreqPackage.PackageSeverity = updt.Package.Severity.Type.ToString();
            }
            if (updt.Package.Reboot != null)
            {
                coreqPackage.PackageRebootType = updt.Package.Reboot.Type.ToString();
            }
            // Sizes are sent as the string form of the SDK numbers, with no unit conversion.
            coreqPackage.PackageSize = updt.DownloadSize.ToString();
            coreqPackage.DiskSpaceRequired = updt.DiskSpaceNeeded.ToString();
            coreqPackage.PackageTips = updt.Summary;
            var readmes = updt.GetReadmeFiles();
            // Only the first readme entry is used. ReadmeUrl is null when the update has none.
            FileToDownloadBean readMeFile = readmes.Count > 0 ? (FileToDownloadBean)readmes[0] : null;
            coreqPackage.ReadmeUrl = readMeFile?.ServerPath;

            return coreqPackage;
        }

        /// <summary>
        /// Get Update parameters
        /// </summary>
        /// <returns>the update parameter list</returns>
        public Modern.Contracts.SystemOptimization.SystemUpdate.UpdateParameters GetUpdateParameters()
        {
            // Always returns the same two parameters, both "false"; nothing on the machine is
            // consulted, so the catch below only guards construction.
            var response = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateParameters();
            try
            {
                var parameterItem = new[]
                {
                     new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateParameterItem(){name = "ProxyRequired",value ="false"},
                     new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateParameterItem(){name = "UNCCredentialRequired",value ="false"},
                };
                response.ParameterList = parameterItem;
            }
            catch (Exception e)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Exception while handling Get-UpdateParameters contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
            }
            return response;
        }

        /// <summary>
        /// Sorts in place by ascending InstallDate with a pairwise exchange loop of order n². Equal
        /// dates may change relative order. Example: dates [3,1,2] become [1,3,2] after the first
        /// outer pass, then [1,2,3].
        /// </summary>
        private void SortUpdatelistByDetail(ref DetailedUpdateHistory[] updatelist)
        {
            // A null array or one with fewer than two entries is already in order and is left
            // untouched.
            if (updatelist == null)
            {
                return;
            }
            else if (updatelist.Length < 2)
            {
                return;
            }
            DetailedUpdateHistory tempUpdate = null;
            // Sort by bublesort.
            for (int i = 0; i < updatelist.Length - 1; i++)
            {
                for (int j = i + 1; j < updatelist.Length; j++)
                {
                    if (updatelist[i].InstallDate > updatelist[j].InstallDate)
                    {
                        tempUpdate = updatelist[j];
                        updatelist[j] = updatelist[i];
                        updatelist[i] = tempUpdate;
                    }
                }
            }
        }

        /// <summary>
        /// Same in-place ascending InstallDate sort as SortUpdatelistByDetail, for SDK Update
        /// arrays. Null or single-entry arrays return unchanged.
        /// </summary>
        private void SortUpdatelist(ref Update[] updatelist)
        {
            if (updatelist == null)
            {
                return;
            }
            else if (updatelist.Length < 2)
            {
                return;
            }
            Update tempUpdate = null;

            // Sort by bublesort.
            for (int i = 0; i < updatelist.Length - 1; i++)
            {
                for (int j = i + 1; j < updatelist.Length; j++)
                {
                    if (updatelist[i].InstallDate > updatelist[j].InstallDate)
                    {
                        tempUpdate = updatelist[j];
                        updatelist[j] = updatelist[i];
                        updatelist[i] = tempUpdate;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an SDK status into the display text used in history items. SVCERR and DWNLDERR
        /// both become "Failed"; any other status is logged and reported as "Unknown".
        /// </summary>
        private static string ParseStatus(UpdateStatus status)
        {
            string ret = "Unknown";
            switch (status)
            {
                case UpdateStatus.INSTALLED:
                    ret = "Installed";
                    break;
                case UpdateStatus.CANCELED:
                    ret = "Canceled";
                    break;
                case UpdateStatus.SVCERR:
                case UpdateStatus.DWNLDERR:
                    ret = "Failed";
                    break;
                default:
                    LogUtil.Logger.Info(string.Format("error update status:{0}", status));
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds the history from the update history recorder rather than from SDK status lists.
        /// Each entry becomes an ordered list of name/value attributes sorted by install time.
        /// </summary>
        public Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistory GetUpdateRecord()
        {
            var response = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistory();
            var items = new List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem>();
            try
            {
                bool bservice = false;
                // Stores the version from GetCurrentVantageVersion on the static
                // EnvironmentManager before the support check on the next line; the ref flag
                // filled by the call is not read afterwards.
                EnvironmentManager.CurrentUapVersion = GetCurrentVantageVersion(ref bservice);
                // When real results aren't supported, pending history is first written into the
                // editable list, so the read below includes it.
                if (!EnvironmentManager.Instance.IsShowRealResultSupported)
                {
                    //Save history to editable list.
                    UpateTaskListDataBase.Instance.WriteHistoryAfterRestart();
                }
                LogUtil.Logger.Info("Get editable Update Record list...");

                // A null result skips the loop, and the response then carries an empty array.
                DetailedUpdateHistory[] results = UpdateHistoryRecorder.Instance.GetUpdateHistory();
                if (results != null)
                {
                    // sort update list by ascending install time
                    SortUpdatelistByDetail(ref results);
                    foreach (DetailedUpdateHistory result in results)
                    {
                        // convert install time to expected format
                        DateTime date = new DateTime(result.InstallDate);
                        // InstallDate is treated as a tick count, and the "s" pattern gives
                        // yyyy-MM-ddTHH:mm:ss. No time-zone conversion happens here.
                        string UTCInstallDate = date.ToString("s");

                        // The attribute order is fixed: the log loop below reads positions 0, 2
                        // and 5 as PackageID, PackageDesc and Status. RollbackSupported is "True"
                        // exactly when HardwareId is non-empty.
                        Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem updatesItem = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem()
                        {
                            UpdateAttributeItemList = new List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem>()
                                 {
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageID", value = result.Id },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageName", value = result.PackageName },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageDesc", value = result.PackageDesc },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "Version", value = result.Version },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "UTCInstallDate", value = UTCInstallDate },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "Status", value = result.Status},
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageSize", value = result.PackageSize},
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageReleaseDate", value = result.PackageReleaseDate},
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "RebootType", value = result.RebootType},
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "Crc", value = result.Crc },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "RollbackSupported", value = (!string.IsNullOrEmpty(result.HardwareId)).ToString()}
                                }
                        };
                        items.Add(updatesItem);
                    }
                    foreach (var historyItem in items)
                    {
                        // Indexes into the attribute list by position, so inserting or reordering
                        // attributes above changes what is logged.
                        LogUtil.Logger.Info("Update history item:\n " + historyItem?.UpdateAttributeItemList[0]?.value + " \n "
                                                                             + historyItem?.UpdateAttributeItemList[2]?.value + " \n " + historyItem?.UpdateAttributeItemList[5]?.value);
                    }
                }
                // Assigned only if nothing above threw; after an exception the list property is
                // left unassigned.
                response.UpdateHistoryList = items.ToArray();
            }
            catch (Exception e)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Exception while handling Get-UpdateHistory contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
            }
            return response;
        }

        /// <summary>
        /// Sets a static flag, so the value is shared by every SystemUpdateAgent instance; no
        /// locking is done here.
        /// </summary>
        public static void SetDelayedRestartRunning(bool delayedRestartRunning)
        {
            _isDelayedRestartRunning = delayedRestartRunning;
        }

        /// <summary>
        /// Static like the flag above and shared across instances; it is written without locking.
        /// </summary>
        public static void  SetRebootNeeded(bool rebootNeeded) 
        {
            _isRebootNeeded = rebootNeeded;
        }

        /// <summary>
        /// Builds the history from the SDK's INSTALLED, DWNLDERR, SVCERR and CANCELED lists, not
        /// from the recorder used by GetUpdateRecord. Status text comes from ParseStatus, so every
        /// item shows Installed, Failed or Canceled.
        /// </summary>
        public Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistory GetUpdateHistory()
        {
            var response = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistory();
            var updateHistoryItems = new List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem>();
            try
            {
                LogUtil.Logger.Info("Get UpDateHistory list...");
                var sdk = SuSdk.Instance;
                // Joins the four lists in that order before sorting. Because the sort may swap
                // entries with equal install times, that join order is not guaranteed to survive
                // for ties.
                var results
                    = Tools.JoinLists(Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.INSTALLED), sdk.GetUpdatesByStatus(UpdateStatus.DWNLDERR)),
                                      Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.SVCERR), sdk.GetUpdatesByStatus(UpdateStatus.CANCELED)));
                if (results != null)
                {
                    // The list is logged before and after sorting so the ordering can be compared
                    // in the log.
                    LogUtil.Logger.Info(string.Format("Before sort update list:\r\nlength: {0}\r\n{1}"
                        , results.Length
                        , GetUpdateListAsString(results)));
                    // sort update list by ascending install time
                    SortUpdatelist(ref results);

                    LogUtil.Logger.Info(string.Format("After sort update list:\r\nlength: {0}\r\n{1}"
                        , results.Length
                        , GetUpdateListAsString(results)));

                    foreach (Update result in results)
                    {
                        // convert install time to expected format
                        DateTime date = new DateTime(result.InstallDate);
                        // Same tick-count to "s" conversion as in GetUpdateRecord.
                        string UTCInstallDate = date.ToString("s");

                        // convert package release time to expected format
                        DateTime tempdate = result.Package.ReleaseDate.Date;
                        // Same manual yyyy-MM-dd formatting as setCriticalUpdateInfo, dropping the
                        // time of day.
                        string packageReleaseDate = tempdate.Year + "-" + tempdate.Month.ToString("00") + "-" + tempdate.Day.ToString("00");

                        Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem updatesItem = new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateHistoryItem()
                        {
                            UpdateAttributeItemList = new List<Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem>()
                                 {
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageID", value = result.Id },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageName", value = result.Package.Name },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageDesc", value = result.Title },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "Version", value = result.Package.Version },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "UTCInstallDate", value = UTCInstallDate },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "Status", value = ParseStatus(result.Status) },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageSize", value = result.DownloadSize.ToString() },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "PackageReleaseDate", value = packageReleaseDate },
                                    new Modern.Contracts.SystemOptimization.SystemUpdate.UpdateAttributeItem() { name = "RebootType", value = result.Package.Reboot?.Type.ToString()}
                                }
                        };
                        // This list carries nine attributes, without the Crc and RollbackSupported
                        // entries that GetUpdateRecord adds.
                        updateHistoryItems.Add(updatesItem);
                    }
                }
                response.UpdateHistoryList = updateHistoryItems.ToArray();
            }
            catch (Exception e)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Exception while handling Get-UpdateHistory contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
            }
            return response;
        }

        /// <summary>
        /// Reports three times as name/value pairs: last scan, last install and next weekly
        /// scheduled scan. A value that can't be obtained stays an empty string.
        /// </summary>
        public Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateInfo GetMostRecentUpdateInfo()
        {
            var response = new Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateInfo();
            try
            {
                LogUtil.Logger.Info("Get MostRecentUpdateInfo list...");
                var MostRecentScan = string.Empty;
                var UpdatesLastInstalled = string.Empty;
                var NextScheduledScan = string.Empty;

                //Most Recent Scan
                MostRecentScan = DateTime.FromBinary(PluginDataBase.Instance.GetCheckUpdateHistoys()).ToString("s");

                //Updates Last Installed
                UpdatesLastInstalled = UpdateHistoryRecorder.Instance.GetLastInstalledTime();

                //Next Scheduled Scan
                TaskScheduler.IRegisteredTaskCollection scheduledTasks;
                // Task Scheduler errors are caught separately, so a scheduler failure leaves only
                // NextScheduledScan empty while the other two values are still returned.
                try
                {
                    scheduledTasks = ConfigScheduledTask.Tool_Schedule.GetAllTasks(_ScheduleTaskPath);

                    if (scheduledTasks != null)
                    {
                        // The scheduler's task collection is indexed from 1, hence the 1..Count
                        // range.
                        for (int i = 1; i <= scheduledTasks.Count; i++)
                        {
                            var task = scheduledTasks[i];
                            // Exact, case-sensitive name match; the first matching task supplies
                            // the next run time.
                            if (task.Name.Equals(_ScheduleWeeklyTaskName))
                            {
                                NextScheduledScan = task.NextRunTime.ToString("s");
                                break;
                            }
                        }
                    }
                } catch (Exception e)
                {
                    LogUtil.Logger.Info(string.Format("Exception while handling GetMostRecentUpdateInfo file path contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
                }
                
                var mostRecentUpdateItems = new Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateItem[]
               {
                    new Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateItem() { name = "MostRecentScan", value = MostRecentScan},
                    new Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateItem() { name = "UpdatesLastInstalled", value = UpdatesLastInstalled},
                    new Modern.Contracts.SystemOptimization.SystemUpdate.MostRecentUpdateItem() { name = "NextScheduledScan", value = NextScheduledScan}
               };

                // Set only if reading the scan and install times didn't throw; otherwise the outer
                // catch leaves MostRecentUpdateList unassigned.
                response.MostRecentUpdateList = mostRecentUpdateItems;
            }
            catch (Exception e)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(string.Format("Exception while handling GetMostRecentUpdateInfo contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
            }
            return response;
        }

        /// <summary>
        /// Loads the ignored-update list from its XML file. A missing file, unreadable content or a
        /// deserialization error all yield an empty response, with only the exception message
        /// logged as a warning.
        /// </summary>
        internal IgnoredUpdateResponse GetIgnoredUpdates()
        {
            IgnoredUpdateResponse response = new IgnoredUpdateResponse();
            try
            {
                if (File.Exists(_IgnoredUpdatesXmlPath))
                {
                    using (var fStream = File.OpenRead(_IgnoredUpdatesXmlPath))
                    {
                        // The XML is parsed into an XDocument first, so malformed content throws
                        // here and falls into the catch before deserialization is attempted.
                        response = Rendavan.Engine.Serializer.Deserialize<IgnoredUpdateResponse>(
                            System.Xml.Linq.XDocument.Load(fStream).ToString());
                    }
                }
                else
                {
                    response = new IgnoredUpdateResponse();
                }
            }
            catch (Exception e)
            {
                response = new IgnoredUpdateResponse();
                LogUtil.Logger.Warn("Exception in GetIgnoredUpdates. e:" + e.Message);
            }
            return response;
        }

        /// <summary>
        /// Reports free space on the drive that holds the common application data folder. On any
        /// failure the size stays unset and a warning is logged.
        /// </summary>
        public async Task<FreeDiskSpaceResponse> GetFreeDiskSpace(Action<Response> intermediateResponseFunction)
        {
            var response = new FreeDiskSpaceResponse();
            try
            {
                // The first two characters of the folder path are the drive designator, so a path
                // such as "C:\ProgramData" is measured as "C:".
                var freeSpace = Telrevex.Util.DiskUtilities.AvailableDiskSpaceByAPI(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).Substring(0, 2));
                response.AvaliableSizeInBytes = freeSpace.ToString();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Exception in GetFreeDiskSpace. e:" + e.Message);
            }
            return response;
        }
    }
}
