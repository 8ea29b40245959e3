/*
 * Carries install progress: the number of the current update, the total number of updates to
 * install and a description of the one being installed, alongside the inherited fields.
 */
using Rendavan.Beans;

namespace Rendavan.Sdk.Event
{
    public class InstallProcessEvent : AbstractEvent
    {
        private int currentUpdateInstalled;
        private int totalUpdatesToInstall;
        private string currentDescriptionInstalling;

        public InstallProcessEvent()
        {

        }

        /// <summary>
        /// Nothing ties this value to TotalUpdatesToInstall, so it can be set above the total or
        /// below zero.
        /// </summary>
        public int CurrentUpdateInstalled
        {
            get
            {
                return this.currentUpdateInstalled;
            }
            set
            {
                this.currentUpdateInstalled = value;
            }
        }

        public int TotalUpdatesToInstall
        {
            get
            {
                return this.totalUpdatesToInstall;
            }
            set
            {
                this.totalUpdatesToInstall = value;
            }
        }

        public string CurrentDescriptionInstalling
        {
            get
            {
                return this.currentDescriptionInstalling;
            }
            set
            {
                this.currentDescriptionInstalling = value;
            }
        }
    }
}
