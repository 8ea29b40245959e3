/*
 * Handles update-related contract requests on the agent. These include merging the ignored-updates
 * list into its XML file, restarting or shutting down Windows, and running update detection.
 * Detection sets the shared IsCheckingOrInstalling flag and execute type, and invalidates Egather
 * data before PluginController searches. It then converts each found Update into an
 * UpdateInformation record, saves the results to PluginDataBase and sends CheckForUpdates metrics.
 * A repeat-occurrence check compares offered packages against the update history and the
 * problematic-packages file, so each such package's Exception metric is sent once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Xml.Linq;

using Common;
using Common.telrevex_util;
using Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;

using Rendavan.Beans;
using Rendavan.Logic;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Nls;
using Telrevex.FileDownloader;
using Telrevex.Mapping;
using Language = Telrevex.Mapping.Language;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using TaskScheduler = Microsoft.Win32.TaskScheduler.TaskService;
using Rendavan.Util;

using System.Security.AccessControl;
using System.Security.Principal;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.SystemUpdateAddin.PayloadTypes;

namespace GarneVel.SystemUpdateAddin
{  
    public partial class SystemUpdateAgent
    {
        #region Publics     


        /// <summary>
        /// Loads the stored ignored list, applies each requested entry, then overwrites the XML
        /// file at _IgnoredUpdatesXmlPath and returns the merged list. For example, stored {A} with
        /// request [B "true", A "false"] becomes {B}.
        /// </summary>
        internal IgnoredUpdateResponse SetIgnoredUpdates(SetIgnoredUpdateRequest request)
        {
            IgnoredUpdateResponse ignoredUpdates = new IgnoredUpdateResponse();            
            ignoredUpdates = GetIgnoredUpdates();

            foreach (var update in request.IgnoredUpdates)
            {
                // Only the exact string "true" adds an entry, so "True" or any other value is
                // ignored here. Names already present are never added twice.
                if (!ignoredUpdates.IgnoredUpdates.Any(x => x.PackageName == update.PackageName))
                {
                    if (update.IsIgnored == "true")
                        ignoredUpdates.IgnoredUpdates.Add(update);
                }

                // This test runs after the add step above, so a just-added entry is seen as
                // present. It is kept only because its IsIgnored is "true". For a request of [A
                // "true", A "false"], the later entry wins and A ends up removed.
                if (ignoredUpdates.IgnoredUpdates.Any(x => x.PackageName == update.PackageName))
                {
                    if (update.IsIgnored == "false")
                        ignoredUpdates.IgnoredUpdates.Remove(ignoredUpdates.IgnoredUpdates.SingleOrDefault(x => x.PackageName == update.PackageName));
                }
            }

            // If Serialize returns null, parsing the empty string throws, so nothing is saved and
            // the exception leaves the method.
            XDocument xdoc = XDocument.Parse(Rendavan.Engine.Serializer.Serialize(ignoredUpdates) ?? string.Empty);
            xdoc.Save(SystemUpdateAgent._IgnoredUpdatesXmlPath);
            return ignoredUpdates;
        }

        /// <summary>
        /// Compares Method case-insensitively against "restart" and "shutdown". A null request, a
        /// null Method or any other text triggers nothing and returns the response with Status
        /// untouched.
        /// </summary>
        public ExitWindowsResponse DoExitWindows(ExitWindowsRequest requestXml)
        {
            ExitWindowsResponse response = new ExitWindowsResponse();
            try
            {
                if (requestXml != null && requestXml.Method != null)
                {
                    if (requestXml.Method.ToLower() == "restart")
                    {
                        Rendavan.Engine.ExitWindows.RestartSystem();
                        response.Status = Result.Success.ToString();
                    }
                    else if (requestXml.Method.ToLower() == "shutdown")
                    {
                        Rendavan.Engine.ExitWindows.ShutdownSystem();
                        response.Status = Result.Success.ToString();
                    }
                }
            }
            catch (Exception e)
            {                
                // Failures from the restart or shutdown call are not rethrown; the caller only
                // sees the Failure status.
                response.Status = Result.Failure.ToString();
                LogUtil.Logger.Info(String.Format("Exception while handling Do-ExitWindows contract request.\r\n{0}\r\n exception info:{1}", requestXml, e.ToString()));                
            }

            return response;
        }

        /// <summary>
        /// Reads sLanguage from the current user's International registry key, defaulting to "en"
        /// when the container cannot be loaded. It then maps that code through the mapping file's
        /// Languages table to its LPS value.
        /// </summary>
        private string GetCurrentUserLanguage()
                {
                    MappingParser mapper = null;
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    mapper = new MappingParser(EnvironmentManager.MappingInterfacePath);
                    string lang = "en";
                    Common.telrevex_util.RegistryContainer rc =
            new SystemContextRegistrySystem().LoadContainer("HKEY_CURRENT_USER\\Control Panel\\International");
                    if (rc != null)
                        lang = rc.GetValue("sLanguage").GetValueAsString();

                    Language language;
                    try
                    {
                        // "IND" is mapped to ENU unless the running app name equals
                        // CURRENT_UAP_NAME, in which case it is looked up like any other code.
                        if ((lang == "IND") && (UpateTaskListDataBase.Instance.CurrentAppName != CURRENT_UAP_NAME))
                        {
                            language = (Language)mapper.Languages["ENU"];
                            return language.LPS;
                        }
                        else
                        {
                            language = (Language)mapper.Languages[lang];
                            lang = language.LPS;
                        }
                    }
                    catch
                    {
                        // Any exception during the lookup, such as a code absent from the table,
                        // falls back to the ENU entry.
                        language = (Language)mapper.Languages["ENU"];
                        lang = language.LPS;
                    }

                    return lang;
                }
                #region Update Detection
        /// <summary>
        /// Runs a plugin search and turns the found updates into UpdateInformation records. It
        /// persists them when saveToDisk is true and reports a CheckForUpdates metric on success,
        /// failure and exception alike. The returned Status is the numeric value of a
        /// ProgressThread.ResultStatus, as a string.
        /// </summary>
        public async Task<UpdateInformationResponse> SystemUpdate_GetAvailableUpdates(UpdateInformationRequest requestXml, Action<Response> intermediateResponseFunction, Telrevex.Util.Enum.ExecuteType executeType = Telrevex.Util.Enum.ExecuteType.AUTO, bool isCmdNeedFilter = true, bool saveToDisk = true)
        {
            // Grab the execute type and don't recalculate it for local dock update.
            EnvironmentUtilities.ExecuteType = executeType;

            UpdateInformationResponse response = new UpdateInformationResponse();
            // Stays true until just before the return. Failures inside the try block are caught,
            // so the reset at the end still runs for them.
            IsCheckingOrInstalling = true;
            UpdateInformation[] updateInformation = null;
            bool bIsLoggedId = false;
            EnvironmentManager.CurrentUapVersion = GetCurrentVantageVersion(ref bIsLoggedId);
            Stopwatch taskDurationTimer = new Stopwatch();
            // A dock request falls back to AUTO when the attached dock's machine type is not in
            // the local supported list. EnvironmentUtilities.ExecuteType keeps the value already
            // set above.
            if (executeType == Telrevex.Util.Enum.ExecuteType.DOCK)
            {
                DockInfoResponse dockInfo = GetDockInfo("");
                List<dynamic> supportedDocks = Rendavan.Util.USBDevInfo.GetLocalListSupportedDocks();
                executeType = supportedDocks.Any(supported => supported.machine_type == dockInfo.MachineType) ? executeType : Telrevex.Util.Enum.ExecuteType.AUTO;
            }
            try
            {
                // With a null request, nothing is searched and the response is returned with
                // Status unset and IsCheckingOrInstalling reset.
                if (requestXml != null)
                {
                    if (requestXml.Language != null)
                    {
                        // Only the presence of a requested language matters; the plugin language
                        // is taken from the user's registry settings, not from the request value.
                        NlsResources.Instance.PluginLanguage = GetCurrentUserLanguage();
                    }

                    if (null != intermediateResponseFunction)
                    {
                        // Stored in a shared field only when supplied, so a null argument leaves
                        // any delegate from an earlier call in place.
                        _getavailableupdatesdelegate = new getAvailableUpdatesDelegate(intermediateResponseFunction);
                    }
                    // whenever we run the detection check to ensure the UES reads up to date data
                    EgatherManager.InvalidateEgather();
                    Dictionary<string, Update> AvailableupdateList = new Dictionary<string, Update>();
                    Dictionary<Update, string> AvailableupdateListBackup = new Dictionary<Update, string>();
                    // The timer covers only the plugin search. Its elapsed seconds are reported in
                    // whichever CheckForUpdates metric this call sends.
                    taskDurationTimer.Start();
                    ProgressThread.ResultStatus pluginSearchStatus = await PluginController.Instance.SearchUpdates(new pluginsearchprogressDelegate(SystemUpdate_GetAvailableUpdateCallBack), executeType, isCmdNeedFilter);
                    taskDurationTimer.Stop();
                    if (pluginSearchStatus == ProgressThread.ResultStatus.INDY_OK)
                    {
                        var updates = PluginController.Instance.UpdateDetails()?.ToList();
                        // An INDY_OK result with no update details leaves Status unset, skips
                        // saving, and sends no metric.
                        if (updates != null && updates.Count() > 0)
                        {
                            updateInformation = new UpdateInformation[updates.Count()];

                            uint i = 0;
                            foreach (Update update in updates)
                            {
                                UpdateInformation UpdateInformation = new UpdateInformation();
                                UpdateInformation.PackageID = update.Id;

                                if (update.Detector != null && update.Detector.CoreqUpdates != null)
                                {
                                    // Joins coreq ids with commas and strips the trailing one: ids
                                    // A and B give "A,B". An empty array leaves the empty string.
                                    string coreqUpdateInfo = string.Empty;
                                    for (int j = 0; j < update.Detector.CoreqUpdates.Length; j++)
                                    {
                                        coreqUpdateInfo += (update.Detector.CoreqUpdates[j].Id) + ",";
                                    }
                                    if (coreqUpdateInfo.Length > 0)
                                    {
                                        coreqUpdateInfo = coreqUpdateInfo.Substring(0, coreqUpdateInfo.Length - 1);
                                    }
                                    UpdateInformation.CoreqPackageID = coreqUpdateInfo;
                                }

                                UpdateInformation.PackageName = update.Package.Name;
                                UpdateInformation.PackageDesc = update.Title;
                                UpdateInformation.PackageVersion = update.Package.Version;
                                UpdateInformation.CurrentInstalledVersion = update.Package.InstalledVersion;
                                UpdateInformation.Crc = update.XMLSHA256;
                                // The two parts are concatenated directly, so any path separator
                                // must already end LocalPath.
                                UpdateInformation.PackageDescPath = update.LocalPath + update.FileName;
                                UpdateInformation.Category = update.Category;
                                //the ReleaseDate contain ms ,we need DateOnly
                                DateTime releaseDate = update.Package.ReleaseDate.Date;

                                // Formats the date part as year-month-day with two-digit month and
                                // day; month 3 and day 7 become "03" and "07".
                                UpdateInformation.PackageReleaseDate = releaseDate.Year.ToString() + "-" + releaseDate.Month.ToString("00") + "-" + releaseDate.Day.ToString("00");
                                UpdateInformation.PackageVendor = update.Package.Vendor.VendorValue;
                               
                                // Type, severity and reboot fields are left unset when the package
                                // lacks them.
                                if (update.Package.PackageType != null)
                                    UpdateInformation.PackageType = update.Package.PackageType.Type.ToString();
                                if (update.Package.Severity != null)
                                    UpdateInformation.PackageSeverity = update.Package.Severity.Type.ToString();
                                if (update.Package.Reboot != null)
                                    UpdateInformation.PackageRebootType = update.Package.Reboot.Type.ToString();
                                UpdateInformation.PackageSize = update.DownloadSize.ToString();
                                UpdateInformation.DiskSpaceRequired = update.DiskSpaceNeeded.ToString();
                                UpdateInformation.PackageTips = update.Summary;

                                IList readmeFiles = update.GetReadmeFiles();
                                // Only the first readme is used. An .html readme is exposed only
                                // if the environment supports HTML readmes; any other extension is
                                // always exposed. EndsWith here is case-sensitive, so ".HTML" is
                                // treated as non-HTML.
                                if (readmeFiles.Count > 0)
                                {
                                    FileToDownloadBean readmeFile = (FileToDownloadBean)readmeFiles[0];
                                    if (readmeFile != null)
                                    {
                                        if (!readmeFile.ServerPath.EndsWith(".html") || EnvironmentManager.Instance.IsReadmeHtmlSupported)
                                        {
                                            UpdateInformation.ReadmeUrl = readmeFile.ServerPath;
                                        }
                                    }
                                }

                                // As with readmes, only the first license file's server path is
                                // reported.
                                IList licenseFiles = update.GetLicenseFiles();
                                if (licenseFiles.Count > 0)
                                {
                                    FileToDownloadBean licenseFile = (FileToDownloadBean)licenseFiles[0];
                                    if (licenseFile != null)
                                    {
                                        UpdateInformation.LicenseUrl = licenseFile.ServerPath;
                                    }
                                }
                                updateInformation[i] = UpdateInformation;
                                // Every update gets a slot in the response array, but the two
                                // dictionaries keep only the first update for a given Id. The
                                // second dictionary maps in the reverse direction.
                                if (!AvailableupdateList.ContainsKey(update.Id))
                                {
                                    AvailableupdateList.Add(update.Id, update);
                                    AvailableupdateListBackup.Add(update, update.Id);
                                }

                                i++;
                            }

                            if (updateInformation.Length == 0)
                            {
                                response.Status = Convert.ToUInt32(ProgressThread.ResultStatus.NO_UPDATES_AVAILABLE).ToString();
                            }
                            else
                            {
                                // On success the status is the numeric value of INDY_OK.
                                response.Status = Convert.ToUInt32(pluginSearchStatus).ToString();
                            }
                            response.UpdateInfo = updateInformation;
                            // Runs before the database is saved, using the update history as it
                            // stands before this result is stored.
                            SendMetricOfProblematicPackage(updateInformation);

                            // With saveToDisk false, neither the plugin database nor the check
                            // history is written; the response and metrics are unaffected.
                            if (saveToDisk)
                            {
                                PluginDataBase.Instance.SavePluginDatabase(AvailableupdateList, AvailableupdateListBackup);
                                PluginDataBase.Instance.SaveCheckUpdateHistoy();
                            }

                            int updateCount = updateInformation.Length;

                            int critical = 0;
                            int recommended = 0;
                            int optional = 0;

                            // Counts updates by severity. Updates with no severity or another
                            // severity type are not counted in any bucket.
                            foreach (Update update in updates)
                            {
                                if (update.Package.Severity != null)
                                {
                                    if (update.Package.Severity.Type == SeverityType.CRITICAL)
                                    {
                                        critical++;
                                    }
                                    else if (update.Package.Severity.Type == SeverityType.RECOMMENDED)
                                    {
                                        recommended++;
                                    }
                                    else if (update.Package.Severity.Type == SeverityType.OPTIONAL)
                                    {
                                        optional++;
                                    }
                                }
                            }

                            string updateDescription = $"Crit={critical.ToString()},Rec={recommended.ToString()},Opt={optional.ToString()}";
                            Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams checkUpdatesTaskParams = new Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams();
                            checkUpdatesTaskParams.RepoType = Rendavan.Util.MetricEventFactory.RepositoryType;
                            checkUpdatesTaskParams.IsLoggedIn = EnvironmentManager.IsLIDLoggedIn;
                            checkUpdatesTaskParams.VantageVersion = EnvironmentManager.CurrentUapVersion;

                            // Create a list of individual update descriptions to go in the "Value" property named "Updates".
                            List<Rendavan.Util.MetricEventFactory.CheckForUpdatesEventUpdateDescrption> updateDescriptions = new List<Rendavan.Util.MetricEventFactory.CheckForUpdatesEventUpdateDescrption>();
                            // Each update contributes its Id and severity to the metric's
                            // per-update list, duplicates included.
                            foreach (Update update in updates)
                            {
                                Rendavan.Util.MetricEventFactory.CheckForUpdatesEventUpdateDescrption thisUpdateDescription = new Rendavan.Util.MetricEventFactory.CheckForUpdatesEventUpdateDescrption();
                                thisUpdateDescription.UpdateId = update.Id;
                                thisUpdateDescription.UpdateSeverity = update.Severity;
                                updateDescriptions.Add(thisUpdateDescription);
                            }

                            // New metric: CheckForUpdates
                            NewMetricCollection.CheckForUpdates(Rendavan.Util.MetricEventFactory.LaunchMode, updateCount, checkUpdatesTaskParams,
                                taskDurationTimer.Elapsed.TotalSeconds.ToString(),
                                Rendavan.Util.MetricEventFactory.Constants.TaskResult.Success.ToString(),
                                updateDescriptions);
                        }
                    }
                    else
                    {
                        // Non-OK results report the plugin's status code and build a failure
                        // description from the plugin's exception message.
                        response.Status = Convert.ToUInt32(pluginSearchStatus).ToString();
                        string reason = PluginController.Instance.ExceptionMessage();
                        // A connection-refused message paired with a no-contract result is
                        // reported as a server-connection failure instead. The message comparison
                        // ignores case.
                        if (("unable to connect to the remote server" == reason.ToLower(CultureInfo.InvariantCulture)) && (ProgressThread.ResultStatus.SUMODE_NO_CONTRACT_FOUND_MATCH == pluginSearchStatus))
                        {
                            pluginSearchStatus = ProgressThread.ResultStatus.SUMODE_FAILED_CONNECT_RCS_SERVER;
                            response.Status = Convert.ToUInt32(pluginSearchStatus).ToString();
                        }
                        // Produces text such as
                        // "Failure-rc=sumode_failed_connect_rcs_server,reason=unable to connect to
                        // the remote server", with the status name lower-cased.
                        string description =
                            Rendavan.Util.MetricEventFactory.Constants.TaskResult.Failure
                            + "-rc="
                            + (pluginSearchStatus).ToString().ToLower(CultureInfo.InvariantCulture)
                            + ",reason="
                            + reason;

                        // If no updates were found, still send a success.
                        if (ProgressThread.ResultStatus.NO_UPDATES_AVAILABLE == pluginSearchStatus)
                        {
                            // Finding nothing still records the check in the history and is
                            // reported as a success metric, though the response keeps the
                            // NO_UPDATES_AVAILABLE status.
                            PluginDataBase.Instance.SaveCheckUpdateHistoy();

                            description =
                            Rendavan.Util.MetricEventFactory.Constants.TaskResult.Success
                            + "-rc="
                            + (ProgressThread.ResultStatus.NO_UPDATES_AVAILABLE).ToString().ToLower(CultureInfo.InvariantCulture)
                            + ",reason="
                            + reason;
                        }

                        Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams checkUpdatesTaskParams = new Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams();
                        checkUpdatesTaskParams.RepoType = Rendavan.Util.MetricEventFactory.RepositoryType;
                        checkUpdatesTaskParams.IsLoggedIn = EnvironmentManager.IsLIDLoggedIn;
                        checkUpdatesTaskParams.VantageVersion = EnvironmentManager.CurrentUapVersion;

                        // New metric: CheckForUpdates
                        NewMetricCollection.CheckForUpdates(Rendavan.Util.MetricEventFactory.LaunchMode, 0, checkUpdatesTaskParams,
                                                            taskDurationTimer.Elapsed.TotalSeconds.ToString(), description);

                        // Log details about checking for updates
                        LogUtil.Logger.Info($"Checking for updates result info:{description}");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in detection or conversion is reported as INDY_GENERAL_EXCEPTION.
                // The plugin's own message is preferred over the exception's message when it is
                // non-empty.
                response.Status = Convert.ToUInt32(ProgressThread.ResultStatus.INDY_GENERAL_EXCEPTION).ToString();

                string exceptionMsg = PluginController.Instance.ExceptionMessage();
                if (string.IsNullOrEmpty(exceptionMsg))
                {
                    exceptionMsg = e.Message;
                }
                string description =
                    Rendavan.Util.MetricEventFactory.Constants.TaskResult.Failure
                    + "-rc="
                    + (ProgressThread.ResultStatus.INDY_GENERAL_EXCEPTION).ToString().ToLower(CultureInfo.InvariantCulture)
                    + ",reason="
                    + exceptionMsg;

                Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams checkUpdatesTaskParams = new Rendavan.Util.MetricEventFactory.CheckForUpdatesEventTaskParams();
                checkUpdatesTaskParams.RepoType = Rendavan.Util.MetricEventFactory.RepositoryType;
                checkUpdatesTaskParams.IsLoggedIn = EnvironmentManager.IsLIDLoggedIn;
                checkUpdatesTaskParams.VantageVersion = EnvironmentManager.CurrentUapVersion;
                
                // New metric: CheckForUpdates
                NewMetricCollection.CheckForUpdates(Rendavan.Util.MetricEventFactory.LaunchMode, 0, checkUpdatesTaskParams,
                    taskDurationTimer.Elapsed.TotalSeconds.ToString(), description);

                // Log details about checking for updates
                LogUtil.Logger.Info($"Exception while handling GetAvailableUpdates contract request.exception info:{e.ToString()}");
            }

            // Applied after every path, including the exception path. A no-contract or aborted
            // result is reported to the caller as "no updates available".
            if (response != null && response.Status == Convert.ToUInt32(ProgressThread.ResultStatus.SUMODE_NO_CONTRACT_FOUND_MATCH).ToString())
            {
                response.Status = Convert.ToUInt32(ProgressThread.ResultStatus.SUMODE_NO_UPDATES_AVAILABLE).ToString();
            }
            if (response != null && response.Status == Convert.ToUInt32(ProgressThread.ResultStatus.ABORT).ToString())
            {
                response.Status = Convert.ToUInt32(ProgressThread.ResultStatus.SUMODE_NO_UPDATES_AVAILABLE).ToString();
            }

            IsCheckingOrInstalling = false;
            return response;
        }
        #endregion

        #region Problematic package
        /// <summary>
        /// An offered package counts as a repeat when a single history entry has both PackageID
        /// equal to its id and Status "Installed". For each repeat not yet marked IsMetricSent, one
        /// Exception metric is sent and the package is recorded. For example, installed X offered
        /// again triggers the metric once, and later checks skip X. The file is written back even
        /// when nothing changed.
        /// </summary>
        internal void SendMetricOfProblematicPackage(UpdateInformation[] updates)
        {
            UpdateHistory updateHistory = GetUpdateHistory();
            ProblematicPackages problematicPackages = GetProblematicPackages();
            if (updates != null && updateHistory?.UpdateHistoryList != null)
            {
                foreach (UpdateInformation update in updates)
                {
                    if (updateHistory.UpdateHistoryList.Any(x =>
                            x.UpdateAttributeItemList.Any(y => y.name == "PackageID" && y.value == update.PackageID) &&
                            x.UpdateAttributeItemList.Any(y => y.name == "Status" && y.value == "Installed")) &&
                        !problematicPackages.ProblematicPackagesHistory.Any(x =>
                            x.PackageID == update.PackageID && x.IsMetricSent))
                    {
                        // New metric: Exception
                        Rendavan.Util.NewMetricCollection.Exception(new MetricEventFactory.ExceptionEventTaskParams() { ExceptionInfo = "Repeat occurrence: " + update.PackageID }, "");

                        // Recording IsMetricSent here is what stops the same package from sending
                        // the metric on later checks.
                        problematicPackages.ProblematicPackagesHistory.Add(new ProblematicPackage
                        { PackageID = update.PackageID, IsMetricSent = true, Issue = "Repeat occurrence" });
                    }
                }
            }

            SetProblematicPackages(problematicPackages);
        }

        /// <summary>
        /// Reads the problematic-packages XML from _SentMetricOfPackage. A missing file returns an
        /// empty instance, and a read or deserialization failure logs a warning and returns an
        /// empty instance. In both cases history is lost for this pass.
        /// </summary>
        internal ProblematicPackages GetProblematicPackages()
        {
            ProblematicPackages problematicPackages = new ProblematicPackages();
            try
            {
                if (File.Exists(_SentMetricOfPackage))
                {
                    using (FileStream fs = File.OpenRead(_SentMetricOfPackage))
                    {
                        // The file is parsed into an XDocument and turned back into a string
                        // because the serializer takes XML text rather than a stream.
                        problematicPackages =
                            Rendavan.Engine.Serializer.Deserialize<ProblematicPackages>(XDocument.Load(fs).ToString());
                    }
                }
                else
                {
                    problematicPackages = new ProblematicPackages();
                }
            }
            catch (Exception)
            {
                problematicPackages = new ProblematicPackages();
                LogUtil.Logger.Warn("Error reading file " + _SentMetricOfPackage);
            }

            return problematicPackages;
        }
        #endregion
    #endregion
}
}
