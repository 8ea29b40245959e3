/*
 * Builds the update list for the downloader group by merging the session's requested updates with
 * deferred updates from the database, then marking declined ones. Start runs
 * LaunchPackageDescriminatorProcess on a worker thread and blocks until that thread ends.
 * Meanwhile the progress property reports the progressPorcent the worker updates. The worker
 * stores its result in uds, or records an exception in ex. PostProcess then throws that exception,
 * or applies the declined statuses to uds and appends the results to session.UpdateResponse. It
 * finally moves the session to the APPLICABILITY state, so the calls must come in the order Start
 * then PostProcess.
 */
using System;
using System.Collections.Generic;
using Telrevex.XmlPackageProcessor;
using Rendavan.Beans;
using Evritra.VantageService.Utilities;
using System.Collections;

namespace Rendavan.Engine.Process
{
    public class PackageDescriminatorProcess : AbstractProcess
    {
        /// <summary>
        /// Result of ManageDeferredPackages, written by the worker thread and read by
        /// ChangeStateForPackages in PostProcess; it stays null if the worker failed before
        /// assigning it.
        /// </summary>
        private Rendavan.Beans.Update[] uds = null;
        /// <summary>
        /// Worker thread created in Start; Start polls it until it is no longer alive.
        /// </summary>
        protected System.Threading.Thread lunchPDP = null;
        private string ProcessName = "PackageDescriminatorProcess";
        private string GROUPPROCESSNAME = "DownloaderGroup";
        /// <summary>
        /// Percentage read by the progress property while the worker raises it step by step; it is
        /// set to 100 when the worker completes without error.
        /// </summary>
        private int progressPorcent = 0;
        /// <summary>
        /// Set together with ex, either by a worker failure or by Cancel; PostProcess checks it
        /// before doing any work.
        /// </summary>
        private bool exception = false;
        private Exception ex;

        public PackageDescriminatorProcess()
        {
        }

        /// <summary>
        /// Runs on a worker thread; any error is logged and recorded so that PostProcess raises it.
        /// </summary>
        private void LaunchPackageDescriminatorProcess()
        {
            try
            {
                LogUtil.Logger.Info("Launching PackageDescriminatorProcess");
                // Copies the session's request into a typed array; entries that are not Update
                // objects become null through the "as" cast.
                Update[] ups = new Update[this.session.UpdateRequest.Count];
                for (int i = 0; i < this.session.UpdateRequest.Count; i++)
                {
                    ups[i] = this.session.UpdateRequest[i] as Update;
                }
                // Deferred updates from the database are merged into the request here, so the
                // result can differ from UpdateRequest only in Status values.
                uds = this.ManageDeferredPackages(ups);
                this.progressPorcent = 100;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("There is an error en the process, e: " + e.Message);
                this.ex = e;
                this.exception = true;
            }
        }

        /// <summary>
        /// Returns every requested update, in request order. A deferred update that is still
        /// supported, and not at a lower version, marks its matching request entry DEFERRED. Other
        /// deferred updates are set to NOT_SUPPORTED in the database and add nothing to the result.
        /// </summary>
        private Update[] ManageDeferredPackages(Update[] updates)
        {
            Rendavan.Engine.DataBase db = DataBase.Instance;
            // The array is sized from one DEFERRED query and filled by enumerating a second one.
            Update[] deferedPackages = new Update[db.GetUpdateWithStatus(UpdateStatus.DEFERRED).Count];
            int count = 0;
            foreach (Update u in db.GetUpdateWithStatus(UpdateStatus.DEFERRED))
            {
                deferedPackages[count] = u;
                count = count + 1;
            }

            ArrayList UdList = new ArrayList();
            // Progress is split into equal steps with one extra slot, e.g. 4 deferred updates gives
            // 100 / 5 = 20 per step; with no deferred updates a single step of 100 is used.
            int porcent = (deferedPackages.Length != 0 ? 100 / (deferedPackages.Length + 1) : 100);
            progressPorcent = progressPorcent + porcent;
            for (int i = 0; i < updates.Length; i++)
            {
                UdList.Add(updates[i]);
            }
            for (int i = 0; i < deferedPackages.Length; i++)
            {
                if (IsUpdateSupported(deferedPackages[i], updates))
                {
                    LogUtil.Logger.Info("The update " + deferedPackages[i].Id + " is still supported");
                    if (IsUpdateAtLowLevel(deferedPackages[i], updates))
                    {
                        try
                        {
                            LogUtil.Logger.Warn("The update " + deferedPackages[i].Id + " is at low level, has a newer version, we will change its status to Not Supported");
                            db.ChangeStatus(deferedPackages[i], UpdateStatus.NOT_SUPPORTED);
                        }
                        catch (DataBaseExceptions.UpdateNotFoundException e)
                        {
                            LogUtil.Logger.Error("The update " + deferedPackages[i].Id + " was not found in the database " + e.Message);
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info("The update " + deferedPackages[i] + " will be added to the pickList");
                        // The first lookup requires both Id and ServerURL to match. Only if that
                        // finds nothing does the second lookup fall back to Id alone, so an entry
                        // from the same server is preferred over one from another server.
                        int position = this.GetPositionInList(deferedPackages[i], UdList, true);
                        if (position > -1)
                        {
                            ((Update)UdList[position]).Status = UpdateStatus.DEFERRED;
                        }
                        else
                        {
                            position = this.GetPositionInList(deferedPackages[i], UdList, false);
                            if (position > -1)
                            {
                                ((Update)UdList[position]).Status = UpdateStatus.DEFERRED;
                            }
                            else
                            {
                                LogUtil.Logger.Error("The update " + deferedPackages[i].Id + " has not been added to the picklist");
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        LogUtil.Logger.Warn("The update " + deferedPackages[i].Id + " will change its status to Not Supported");
                        db.ChangeStatus(deferedPackages[i], UpdateStatus.NOT_SUPPORTED);
                    }
                    catch (DataBaseExceptions.UpdateNotFoundException e)
                    {
                        LogUtil.Logger.Error("The update " + deferedPackages[i].Id + " was not found in the database " + e.Message);
                    }
                }
                // Progress grows per deferred update, so the total stays at or below 100.
                this.progressPorcent = this.progressPorcent + porcent;
            }
            Update[] result = new Update[UdList.Count];
            int index = 0;
            foreach (Update u in UdList)
            {
                result[index] = u;
                index = index + 1;
            }
            return result;
        }

        /// <summary>
        /// Returns true when the deferred update's Id is in the request list (case-insensitive).
        /// Otherwise it looks for the update's repository among the configured local repositories,
        /// skipping any marked as failed. It returns true only when no usable match is found.
        /// </summary>
        private bool IsUpdateSupported(Update reviewedUpdate, Update[] updateList)
        {
            bool supported = false;
            bool updateRepositoryStillSupported = false;

            for (int i = 0; i < updateList.Length; i++)
            {
                if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    LogUtil.Logger.Trace("In -> " + updateList[i].Status.ToString());
                    LogUtil.Logger.Trace("true will be returned");
                    supported = true;
                    break;
                }
            }

            if (supported)
            {
                updateRepositoryStillSupported = true;
            }
            else
            {
                bool repositoryFound = false;
                string updaterepository           = reviewedUpdate.RepositoryLocation;
                foreach (string repository in Rendavan.Environment.EnvironmentManager.Instance.AryStrLocalRepositories)
                {
                    // Entering this branch needs just one of the two conditions; the inner check
                    // needs both. If only one holds, the entry is neither matched nor compared as
                    // a path, and the loop moves on.
                    if((updaterepository.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("download.example") > -1) || (repository.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER")))
                    {
                        if ((updaterepository.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("download.example") > -1) && (repository.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER")))
                        {
                            // A failed SUPPORTCENTER entry does not count as a match, so the loop
                            // keeps looking at later entries.
                            if (Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
                            {
                                continue;
                            }

                            repositoryFound = true;
                            break;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Appending a backslash before GetDirectoryName strips a trailing
                            // separator, so "C:\REPO" and "C:\REPO\" both yield "C:\REPO" and
                            // compare equal after upper-casing.
                            string repos       = System.IO.Path.GetDirectoryName(repository.ToUpper(System.Globalization.CultureInfo.InvariantCulture) + @"\");
                            string updateRepos = System.IO.Path.GetDirectoryName(updaterepository.ToUpper(System.Globalization.CultureInfo.InvariantCulture) + @"\");
                            if(repos.Equals(updateRepos))
                            {
                                if(Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(updateRepos))
                                {
                                    continue;
                                }

                                repositoryFound = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {

                        }                       
                    }
                }

                if (!repositoryFound)
                {
                    updateRepositoryStillSupported = true;
                }
            }
            if (updateRepositoryStillSupported)
            {
                LogUtil.Logger.Error("The update " + reviewedUpdate.Id + " is still supported");
            }
            return updateRepositoryStillSupported;
        }

        /// <summary>
        /// Returns true when a requested update has the same Id and package name (both
        /// case-insensitive) and neither parseVersion call, with or without the "^" prefix, accepts
        /// the deferred version against the requested one.
        /// </summary>
        private bool IsUpdateAtLowLevel(Update reviewedUpdate, Update[] updateList)
        {
            bool lowLevel = false;
            for (int i = 0; i < updateList.Length; i++)
            {
                if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    if (String.Compare(reviewedUpdate.Package.Name, updateList[i].Package.Name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        if (!(
                            Gur.LevelVersionParser.parseVersion("^" + reviewedUpdate.Package.Version, updateList[i].Package.Version) ||
                            Gur.LevelVersionParser.parseVersion(reviewedUpdate.Package.Version, updateList[i].Package.Version))
                           )
                        {
                            LogUtil.Logger.Error("The reviewed update " + reviewedUpdate.Id + " is at a LOWER level, the status must be changed to NOT_SUPPORTED");
                            lowLevel = true;
                            break;
                        }
                    }
                }
            }
            return lowLevel;
        }

        /// <summary>
        /// Returns the index of the first entry whose Id matches, and also its ServerURL when
        /// bCompareServerpath is true; both comparisons ignore case. Returns -1 when nothing
        /// matches, including on an empty list.
        /// </summary>
        private int GetPositionInList(Update deferredUpdate, ArrayList list, bool bCompareServerpath)
        {
            int result = -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (bCompareServerpath)
                {
                   if (String.Compare(((Update)list[i]).Id, deferredUpdate.Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0
                                 && String.Compare(((Update)list[i]).ServerURL, deferredUpdate.ServerURL, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        result = i;
                        break;
                    }
                }
                else
                {
                    if (String.Compare(((Update)list[i]).Id, deferredUpdate.Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        result = i;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks entries of uds as DECLINED in place, since upds refers to the same array, and
        /// returns that array.
        /// </summary>
        private Update[] ChangeStateForPackages()
        {
            Rendavan.Engine.DataBase db = Rendavan.Engine.DataBase.Instance;
            Update[] upds = uds;
            System.Collections.IList declinedUpdates = db.GetUpdateWithStatus(UpdateStatus.DECLINED);


            bool[] matched = new bool[declinedUpdates.Count];
            // Declined updates matched on Id plus ServerURL are skipped in the Id-only pass; the
            // others still get the Id-only pass.
            for (int i = 0; i < declinedUpdates.Count; i++)
            {
                for (int j = 0; j < upds.Length; j++)
                {
                    if (String.Compare(((Update)declinedUpdates[i]).Id, upds[j].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0
                        && String.Compare(((Update)declinedUpdates[i]).ServerURL, upds[j].ServerURL, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        upds[j].Status = UpdateStatus.DECLINED;
                        matched[i] = true;
                        break;
                    }
                }
            }
            // The second pass runs only if at least one declined update found no Id plus ServerURL
            // match.
            if (Array.IndexOf(matched, false) > -1)
            {


                for (int i = 0; i < declinedUpdates.Count; i++)
                {
                    if (matched[i])
                    {
                        continue;
                    }
                    for (int j = 0; j < upds.Length; j++)
                    {
                        if (String.Compare(((Update)declinedUpdates[i]).Id, upds[j].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            upds[j].Status = UpdateStatus.DECLINED;
                            break;
                        }
                    }
                }
            }
            return upds;
        }

        /// <summary>
        /// Builds a new event on every read from the current progressPorcent value, so callers see
        /// the worker's progress while Start is still blocking.
        /// </summary>
        public override Rendavan.Sdk.Event.IEvent progress
        {
            get
            {
                Rendavan.Sdk.Event.IEvent result = new Rendavan.Sdk.Event.CommonProcessEvent() { Progress = this.progressPorcent, ProcessName = this.processName, GroupProcessName = GROUPPROCESSNAME };
                return result;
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

        public override void PreProcess()
        {
        }

        /// <summary>
        /// Blocks the caller by polling every 300 ms until the worker thread ends, so PostProcess
        /// always sees the worker's final uds, exception and progress values.
        /// </summary>
        public override void Start()
        {
            System.Threading.ThreadStart lunchParallelProcess = new System.Threading.ThreadStart(LaunchPackageDescriminatorProcess);
            lunchPDP = new System.Threading.Thread(lunchParallelProcess);
            (lunchPDP).Start();
            while (lunchPDP.IsAlive)
            {
                System.Threading.Thread.Sleep(300);
            }
        }

        public override void PostProcess()
        {
            // Re-throws an error recorded by the worker or a cancellation recorded by Cancel; in
            // either case the session state and UpdateResponse are left unchanged.
            if (exception)
            {
                throw ex;
            }

            Rendavan.Beans.Update[] processedPackages = this.ChangeStateForPackages();

            for (int i = 0; i < processedPackages.Length; i++)
            {
                // Offer-type updates are left out of the response while offers are disabled in the
                // environment; all other updates are appended.
                if (processedPackages[i].Package.Severity.Type == SeverityType.Evritra_Offer)
                {
                    if (Rendavan.Environment.EnvironmentManager.BOfferEnabled == false)
                    {
                        continue;
                    }
                }
                this.session.UpdateResponse.Add(processedPackages[i]);
            }
            // Moves the session on to APPLICABILITY; the downloader processes check this state to
            // decide how to split and download files.
            this.session.SessionState = Session.State.APPLICABILITY;
        }

        /// <summary>
        /// Does not stop the worker thread; it only records a UserCancelException, which
        /// PostProcess then throws.
        /// </summary>
        public override void Cancel()
        {
            LogUtil.Logger.Info("Canceling Package Descriminator Process");
            this.exception = true;
            this.ex = new UserCancelException("User cancelled");
        }
    }    
}
