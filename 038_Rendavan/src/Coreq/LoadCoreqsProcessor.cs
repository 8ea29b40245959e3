/*
 * Produces the starting install order for a set of candidate updates. It publishes them as the
 * shared GUR2 candidate list, loads each update's coreq links and keeps the updates that have no
 * coreq list. It then sorts those by reboot type and reorders them so child updates follow their
 * parents. The candidate list is logged before and after ordering. CoreqProcessor runs this as its
 * first stage, and the private helpers match that class's helpers step for step.
 */
using System;
using System.Collections;
using Evritra.VantageService.Utilities;
using Rendavan.Gur;
using System.Text;

namespace Rendavan.Coreq
{
    /// <summary>
    /// Summary description for LoadCoreqsProcessor.
    /// </summary>
    public class LoadCoreqsProcessor : AbstractUpdateProcessor
    {
        protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] ups)
        {
            //Set candidate updates list
            Rendavan.Gur.GUR2.CandidateUpdates = ups;

            //Set cascade tree with updates from database
            foreach (Rendavan.Beans.Update up in ups)
            {
                up.LoadUpdateCoreqs();
            }

            LogUtil.Logger.Info("Candidate list:\r\n" + GetUpdateListAsString(ups));

            //get current updates
            Rendavan.Beans.Update[] updates = GetUncoreqUpdates(ups);

            ////get updates order
            updates = OrderUpdatesByRebootType(updates);

            // Ordering is checked against the full input ups, so an update dropped by the earlier
            // filters can come back only as a child, at any depth, of an update that was kept.
            updates = OrderUpdatesByCoreq(updates, ups);
            
            LogUtil.Logger.Info("Resulted order of candidate list:\r\n" + GetUpdateListAsString(updates));
            return updates;
        }

        #region Filter
        /// <summary>
        /// Returns, in input order, the updates whose Detector is null or has no CoreqUpdates; the
        /// rest are left out.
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
        /// Five passes build a stable order by reboot type: none or INTERNAL, then SHELL,
        /// REBOOT_SHELL, EXTERNAL and SHUTDOWN_SHELL. Reboot types matching no pass are left out.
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
        /// Keeps each up that equals a member of updates, then appends its ordered ChildUpdates
        /// through FilterUpdates, so each child ends up after its parent even if it was listed
        /// earlier.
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
        /// Removing and then adding moves an already listed update to the end rather than
        /// duplicating it: [A, B] with [A] becomes [B, A].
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
        
        /// <summary>
        /// Builds one line per update, "Title[reboot type N]" ending in CRLF, where N is the reboot
        /// type's integer value, or the word null when there is no reboot entry.
        /// </summary>
        private string GetUpdateListAsString(Rendavan.Beans.Update[] ups)
        {
            StringBuilder sb = new StringBuilder();
            foreach(Rendavan.Beans.Update up in ups)
            {
                string rebootType;
                if(up.Package.Reboot != null)
                {
                    rebootType = ((int)up.Package.Reboot.Type).ToString();                
                }
                else
                {
                    rebootType = "null";
                }
                sb.AppendFormat("{0}[reboot type {1}]\r\n", up.Title, rebootType);
            }
            return sb.ToString();
        }
        #endregion
    }
}
