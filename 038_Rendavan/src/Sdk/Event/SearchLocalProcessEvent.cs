/*
 * Reports the progress of a search through local repositories: the repository and the folder being
 * searched, plus public index and total counters that DisplayText formats into one line.
 */
using Rendavan.Beans;

namespace Rendavan.Sdk.Event
{
    public class SearchLocalProcessEvent : AbstractEvent
    {
        private string currentLocalRepository;
        private string currentSearchingFolder;
        #region size of lr
        /// <summary>
        /// Both fields default to -1 and are public fields rather than properties, so until they
        /// are set DisplayText shows -1 for each.
        /// </summary>
        public int indexRep = -1;
        public int totalReps = -1;
        #endregion

        public SearchLocalProcessEvent()
        {

        }

        public string DisplayText
        {
            get
            {
                // For example, with repository "Repo", indexRep 2 and totalReps 5 this gives "Repo
                // (2 of 5)". A null repository formats as an empty string.
                return string.Format("{0} ({1} of {2})", CurrentLocalRepository, indexRep, totalReps);
            }
        }

        public string CurrentLocalRepository
        {
            get
            {
                return this.currentLocalRepository;
            }
            set
            {
                this.currentLocalRepository = value;
            }
        }

        public string CurrentSearchingFolder
        {
            get
            {
                return this.currentSearchingFolder;
            }
            set
            {
                this.currentSearchingFolder = value;
            }
        }
        
    }
}
