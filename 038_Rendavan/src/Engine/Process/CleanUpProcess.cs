/*
 * Removes duplicate packages from the updates in the session, keeping one update per package name.
 * PreProcess only marks the removing-duplicates subphase and Start does nothing. The filtering
 * happens in PostProcess, which reads the session request and writes the reduced list as the
 * session response. Progress is reported as a new common event carrying only the process and group
 * names.
 */
using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Sdk.Event;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{
    public class CleanUpProcess : AbstractProcess
    {
        private const String PROCESS_NAME = "CleanUpProcess";
        /// <summary>
        /// This step reports under its own group, not the downloader group.
        /// </summary>
        private String GROUPPROCESSNAME = "HelpCenterGroup";
        public CleanUpProcess() { }

        public override IEvent progress
        {
            get
            {
                // A new event is built on each read, so its progress is never advanced beyond the
                // event's default.
                return new CommonProcessEvent() { ProcessName = this.processName, GroupProcessName = GROUPPROCESSNAME };
            }
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return this.GROUPPROCESSNAME;
            }
        }

        public override void PreProcess() 
        {
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.RemovingDuplicatePackages);
        }
        public override void PostProcess() 
        {
            // If the filter throws, the response becomes null rather than the unfiltered request.
            this.session.UpdateResponse = this.RemoveLowVersionUpdates(this.session.UpdateRequest);
        }
        public override void Start() { }
        public override void Cancel() { }

        /// <summary>
        ///  Removes the low version updates from the list of updates given
        /// </summary>
        /// <param name="update">the list of updates to filter</param>
        /// <returns>the filtered list</returns>
        private IList RemoveLowVersionUpdates(IList update)
        {
            try
            {
                // Keyed by the lowercased package name, so "Foo" and "foo" count as one package;
                // the value is the update kept so far for that name.
                Hashtable listOfUpdates = new Hashtable();

                int updateCount = update.Count;
                for (int cnt = 0; cnt < updateCount; ++cnt)
                {
                    Update updateToVerify = (Update)update[cnt];
                    // Null entries are skipped and never reach the result.
                    if (updateToVerify != null)
                    {
                        string packageName = updateToVerify.Package.Name.ToLower();
                        if (listOfUpdates.ContainsKey(packageName))
                        {
                            // Versions are then compared ignoring case with the invariant culture,
                            // so "1.0A" and "1.0a" count as the same version.
                            Update existingUpdate = (Update)listOfUpdates[packageName];
                            Console.WriteLine(existingUpdate.Package.Version);
                            // we know that the two packages have the same name so we look at the version
                            if (String.Compare(existingUpdate.Package.Version, updateToVerify.Package.Version, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                // checking for same version / different repository
                                //  Hosted repository is preferred over the Local repository
                                if ((updateToVerify.RepositoryType > existingUpdate.RepositoryType) && (existingUpdate.Status != UpdateStatus.DEFERRED && existingUpdate.Status != UpdateStatus.DECLINED) || (updateToVerify.Status == UpdateStatus.DEFERRED || updateToVerify.Status == UpdateStatus.DECLINED))
                                {
                                    // Because && binds tighter than ||, the new update wins when
                                    // it has a higher repository type and the kept one is neither
                                    // deferred nor declined. It also wins whenever the new one is
                                    // itself deferred or declined, so such an entry later in the
                                    // list replaces an earlier active one of the same version.
                                    listOfUpdates[packageName] = updateToVerify;
                                }
                            }
                            else // if the version numbers are different
                            {
                                // For differing versions the new update replaces the kept one when
                                // this parser call returns false, given the new version with "^"
                                // appended and the kept version.
                                if (!LevelVersionParser.parseVersion(updateToVerify.Package.Version + "^", existingUpdate.Package.Version))
                                {
                                    listOfUpdates[packageName] = updateToVerify;
                                }
                            }
                        }
                        else
                        {
                            // First update seen for this name is kept until a later one displaces
                            // it.
                            listOfUpdates.Add(packageName, updateToVerify);
                        }
                    }
                }

                // transform it to an array to return a generic list
                object[] array = new object[listOfUpdates.Count];
                // Hashtable enumeration follows no set order, so the surviving updates are not
                // returned in input order.
                listOfUpdates.Values.CopyTo(array, 0);
                return array;
            }
            catch (Exception)
            {
                // Any exception, such as a null Package or package name, yields null instead of a
                // list.
                return null;
            }
        }
    }
}
