/*
 * Builds the final install list from candidate updates. ProcessUpdatesImplementation first
 * reorders them with LoadCoreqsProcessor, then loads each update's detector and strips coreqs that
 * are already installed. It then walks coreq and child links depth-first, so each coreq lands
 * before the update that needs it and each child lands after it, and updates picked this way move
 * from NEW to PICK_LIST in the database. Progress is kept in currentStep from 0 to 100 and read
 * through Progress, while Cancel sets a flag that is checked between stages. DependPackageCheck
 * runs a similar load, order and detect pass without the depth-first walk.
 */
using System;
using System.Collections;
using Evritra.VantageService.Utilities;
using Rendavan.Gur;

namespace Rendavan.Coreq
{
    /// <summary>
    /// Summary description for CoreqProcessor.
    /// </summary>
    public class CoreqProcessor : AbstractUpdateProcessor
    {
        /// <summary>
        /// Set only by Cancel and never cleared here, so once it is set, each later run of
        /// ProcessUpdatesImplementation returns null at its first checkpoint.
        /// </summary>
        bool cancel = false;

        private const float numberOfSteps = 100;
        /// <summary>
        /// Percentage of work done, from 0 to 100. The detector loop adds 95/n per update, so with
        /// 4 updates it grows by 23.75 each time.
        /// </summary>
        private float currentStep = 0;

        /// <summary>
        /// Only a NEW update moves to PICK_LIST. The in-memory status changes first, so if the
        /// database call throws, the error is logged and the object still says PICK_LIST.
        /// </summary>
        private void UpdateDatabaseStatus(Rendavan.Beans.Update update)
        {
            if (update.Status == Rendavan.Beans.UpdateStatus.NEW)
            {
                try
                {
                    update.Status = Rendavan.Beans.UpdateStatus.PICK_LIST;
                    Engine.DataBase.Instance.ChangeStatus(update, Rendavan.Beans.UpdateStatus.PICK_LIST);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("Error changing update status: " + update.Id + " e:" + ex.Message);
                }
            }
        }

        //----------------------
        private void AddUpdateList(Rendavan.Beans.Update update, ArrayList orderedUpdates, ArrayList visitedUpdates)
        {
            // visitedUpdates records every update already visited, so shared or circular coreq
            // and child links cannot recurse forever. Updates already installed, or with an unmet
            // dependency or critical version, are skipped along with their coreqs and children.
            if (visitedUpdates.IndexOf(update) == -1 && !update.Detector.DetectInstalled && update.Detector.DetectDependence && update.Detector.DetectCriticalVersion)
            {
                visitedUpdates.Add(update);
                // The status changes before recursion, so every update reached through a coreq or
                // child link is marked too, provided it passes the checks above.
                UpdateDatabaseStatus(update);

                //1.get coreq updates
                if (update.Detector.CoreqUpdates != null)
                {
                    // Coreqs are added before the update and children after it: for update U with
                    // coreq A and child C, the list grows as A, then U, then C.
                    for (int i = 0; i < update.Detector.CoreqUpdates.Length; i++)
                    {
                        AddUpdateList(update.Detector.CoreqUpdates[i], orderedUpdates, visitedUpdates);
                    }
                }

                //2.get current updated
                orderedUpdates.Add(update);

                //3.get child updates
                Rendavan.Beans.Update[] childupdates = update.Detector.ChildUpdates;
                if (childupdates != null)
                {
                    for (int j = 0; j < childupdates.Length; j++)
                    {
                        AddUpdateList(childupdates[j], orderedUpdates, visitedUpdates);
                    }
                }
            }
        }

        #region Filter
        /// <summary>
        /// Returns, in input order, the updates whose Detector is null or has no CoreqUpdates;
        /// updates carrying a coreq list are left out of the result.
        /// </summary>
        private Rendavan.Beans.Update[] GetUncoreqUpdates(Rendavan.Beans.Update[] ups)
        {
            ArrayList list = new ArrayList();

            //Get current uncoreq updates
            foreach (Rendavan.Beans.Update up in ups)
            {
                if (up.Detector != null && up.Detector.CoreqUpdates != null)
                {
                    GetUncoreqUpdates(up.Detector.CoreqUpdates);
                }
                else
                {
                    list.Add(up);
                }
            }

            return list.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[];
        }

        /// <summary>
        /// A stable sort by reboot type done in five passes: no reboot or INTERNAL, then SHELL,
        /// REBOOT_SHELL, EXTERNAL and SHUTDOWN_SHELL. For [A EXTERNAL, B no reboot, C SHELL] it
        /// returns [B, C, A]. A reboot type matching none of the passes is left out, and a null
        /// Package throws.
        /// </summary>
        private Rendavan.Beans.Update[] OrderUpdatesByRebootType(Rendavan.Beans.Update[] ups)
        {
            ArrayList list = new ArrayList();

            foreach (Rendavan.Beans.Update up in ups)
            {
                //reboot==null|| return_code==0
                if (up.Package.Reboot == null || (up.Package.Reboot != null && up.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.INTERNAL))
                {
                    list.Add(up);
                }
            }

            foreach (Rendavan.Beans.Update up in ups)
            {
                //reboot==3
                if (up.Package.Reboot != null && up.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHELL)
                {
                    list.Add(up);
                }
            }

            foreach (Rendavan.Beans.Update up in ups)
            {
                //reboot==5
                if (up.Package.Reboot != null && up.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_SHELL)
                {
                    list.Add(up);
                }
            }

            foreach (Rendavan.Beans.Update up in ups)
            {
                if (up.Package.Reboot != null && up.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.EXTERNAL)
                {
                    list.Add(up);
                }
            }

            foreach (Rendavan.Beans.Update up in ups)
            {
                if (up.Package.Reboot != null && up.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN_SHELL)
                {
                    list.Add(up);
                }
            }

            return list.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[];
        }

        /// <summary>
        /// Keeps each up that equals a member of updates and is not yet listed, then orders its
        /// ChildUpdates the same way and moves them to the end through FilterUpdates, so children
        /// follow their parent. If ups is [C, P] and C is P's child, the list goes [C], then [C,
        /// P], then [P, C].
        /// </summary>
        private Rendavan.Beans.Update[] OrderUpdatesByCoreq(Rendavan.Beans.Update[] ups, Rendavan.Beans.Update[] updates)
        {
            ArrayList list = new ArrayList();

            foreach (Rendavan.Beans.Update up in ups)
            {
                foreach (Rendavan.Beans.Update updte in updates)
                {
                    if (updte.Equals(up) && list.IndexOf(up) < 0)
                    {
                        list.Add(up);
                    }
                }

                if (up.Detector != null && up.Detector.ChildUpdates != null)
                {
                    FilterUpdates(list, OrderUpdatesByCoreq(up.Detector.ChildUpdates, updates));
                }
            }

            return list.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[];
        }

        /// <summary>
        /// Appends each update to list, first removing an equal entry if there is one, so an update
        /// already present moves to the end instead of appearing twice.
        /// </summary>
        private void FilterUpdates(ArrayList list, Rendavan.Beans.Update[] updates)
        {
            foreach (Rendavan.Beans.Update up in updates)
            {
                if (list.IndexOf(up) >= 0)
                {
                    list.Remove(up);
                }

                list.Add(up);
            }
        }

        #endregion
        //-----------------------

        public Rendavan.Beans.Update[] DependPackageCheck(Rendavan.Beans.Update[] ups)
        {
            // A null array is rejected up front; any later failure is only logged.
            if (ups == null)
            {
                throw new NullReferenceException("Updates cannot be null");
            }

            Rendavan.Beans.Update[] updates = ups;

            try
            {
                //Set candidate updates list
                if (Rendavan.Gur.GUR2.CandidateUpdates == null)
                {
                    Rendavan.Gur.GUR2.CandidateUpdates = ups;
                }

                //Set cascade tree with updates from database
                foreach (Rendavan.Beans.Update up in ups)
                {
                    up.LoadUpdateCoreqs();
                }

                //get current updates
                updates = GetUncoreqUpdates(ups);

                ////get updates order
                updates = OrderUpdatesByRebootType(updates);

                updates = OrderUpdatesByCoreq(updates, ups);

                //Add Match drivers
                for (int i = 0; i < updates.Length; i++)
                {
                    updates[i].LoadUpdateDetector(false);
                }

                for (int i = 0; i < updates.Length; i++)
                {
                    if (!updates[i].Detector.DetectInstalled)
                    {
                        updates[i].Detector.RemovedInstalledCoreqs();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the method returns whatever updates held at that moment: the input
                // array if ordering failed early, or the ordered array if a detector step failed.
                LogUtil.Logger.Error("Exception happened in DependPackageCheck e:" + ex.Message);
            }

            return updates;
        }

        protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates)
        {
            // The incoming array is replaced by LoadCoreqsProcessor's ordering, so every later
            // step works on the reordered list.
            updates = new LoadCoreqsProcessor().ProcessUpdates(updates);

            this.currentStep = 0;
            LogUtil.Logger.Error("Beginning Coreq process: Received " + updates.Length.ToString() + "Updates");
            Rendavan.Beans.Update[] ups = null;
            try
            {
                if (this.cancel)
                {
                    return null;
                }

                //Set candidate updates list
                Rendavan.Gur.GUR2.CandidateUpdates = updates;

                //---------------------------------
                for (int i = 0; i < updates.Length; i++)
                {

                    DateTime startTime = DateTime.Now;

                    updates[i].LoadUpdateDetector(false);

                    TimeSpan duration = DateTime.Now - startTime;

                    // Detection time is stored in seconds with three decimals; for example, half a
                    // second becomes "0.500".
                    updates[i].CheckDuration = duration.TotalSeconds.ToString("0.000");


                    this.currentStep += 95f / (float)updates.Length;

                }

                // Set to exactly 95 because adding the float 95/n n times need not total 95, and
                // with zero updates the loop adds nothing.
                this.currentStep = 95;

                if (this.cancel)
                {
                    return null;
                }

                for (int i = 0; i < updates.Length; i++)
                {
                    // Only updates not yet installed have their installed coreqs removed;
                    // installed ones are skipped later by AddUpdateList anyway.
                    if (!updates[i].Detector.DetectInstalled)
                    {
                        updates[i].Detector.RemovedInstalledCoreqs();
                    }
                }

                this.currentStep = 97;

                if (this.cancel)
                {
                    return null;
                }

                //Add update list			
                ArrayList orderedUpdates = new ArrayList();
                // One visited list is shared by all top-level updates, so an update already
                // reached as a coreq of an earlier one is not added again when its own turn comes.
                ArrayList visitedUpdates = new ArrayList();
                for (int i = 0; i < updates.Length; i++)
                {
                    AddUpdateList(updates[i], orderedUpdates, visitedUpdates);
                }

                Rendavan.Beans.Update[] ups2 = orderedUpdates.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[];

                if (this.cancel)
                {
                    return null;
                }


                this.currentStep = 98;

                SeverityCascadeProcessor pfcp = new SeverityCascadeProcessor();
                pfcp.ProcessUpdates(ups2);

                // numberOfSteps is 100, so this marks the run as complete.
                this.currentStep = numberOfSteps;

                LogUtil.Logger.Info("Ending Coreq process: Return" + ups2.Length.ToString() + "Updates");
                ups = ups2;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Error processing updates, e:" + e.Message);
                // Any exception in the stages yields an empty array rather than null; null comes
                // back only from a cancel checkpoint.
                ups = new Rendavan.Beans.Update[0];
            }

            LogUtil.Logger.Info("Ending Coreq process: Return" + ups.Length.ToString() + "Updates");
            return ups;
        }

        public void Cancel()
        {
            this.cancel = true;
        }

        public Rendavan.Sdk.Event.CommonProcessEvent Progress
        {
            get
            {
                Rendavan.Sdk.Event.CommonProcessEvent e = new Rendavan.Sdk.Event.CommonProcessEvent();
                // Because numberOfSteps is 100, this is currentStep truncated to an int: 71.25
                // gives 71.
                e.Progress = (int)(numberOfSteps * this.currentStep / 100);
                return e;
            }
        }
    }
}
