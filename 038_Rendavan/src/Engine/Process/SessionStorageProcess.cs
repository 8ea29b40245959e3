/*
 * Collects the update requests of several sessions into one list and hands the merged list to the
 * last of them. The same instance is reused across runs: PreProcess counts each run in nIndex, and
 * Start appends the current UpdateRequest. Only when the count reaches the target given to the
 * constructor is the accumulated list set as the session's UpdateResponse; earlier runs just mark
 * their session CANDIDATE.
 */
#region

using System.Collections;
using Evritra.VantageService.Utilities;

using Rendavan.Sdk.Event;

#endregion

namespace Rendavan.Engine.Process
{
    public class SessionStorageProcess : AbstractProcess
    {
        private ArrayList aryUpdateResponse;
        private const string PROCESS_NAME = "SessionStorageProcess";
        private string GROUPPROCESSNAME = "HelpCenterGroup";
        private int nIndex;
        /// <summary>
        /// The -1 default is replaced by the constructor argument.
        /// </summary>
        private int nSession = -1;

        public SessionStorageProcess(int nSes)
        {
            nSession = nSes;
            aryUpdateResponse = new ArrayList();
        }

        public override IEvent progress
        {
            get
            {
                return new CommonProcessEvent
                {
                    ProcessName = processName,
                    GroupProcessName = GROUPPROCESSNAME
                };
            }
        }

        public override void PreProcess()
        {
            ++nIndex;
        }

        public override void PostProcess()
        {
        }

        public override void Start()
        {
            aryUpdateResponse.AddRange(session.UpdateRequest);
            // Example: with nSes 3, runs one and two only accumulate, and run three publishes all
            // three requests together.
            if (nIndex != nSession)
            {
                session.SessionState = Session.State.CANDIDATE;
            }
            else
            {
                MergeSessions();
            }
        }

        public override void Cancel()
        {
        }

        public override string processName
        {
            get { return PROCESS_NAME; }
        }

        public override string GroupProcessName
        {
            get { return GROUPPROCESSNAME; }
        }

        public bool MergeSessions()
        {
            // Assigns the accumulated list itself, so the response shares the same list instance.
            session.UpdateResponse = aryUpdateResponse;

            return true;
        }
    }
}
