using System;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Telrevex.Helpcenter;


namespace Rendavan.Engine
{
    /// <summary>
    /// Factory that helps building a repository downloading process
    /// </summary>
    public class FactoryHelpCenter
    {
        //Contants
        private const String STR_SUPPORTCENTER = "SUPPORTCENTER";
        private const String LOCAL = "LOCAL";
        private const String SUPPORTCENTER = "SUPPORTCENTER";

        //Environment manager
        EnvironmentManager env = EnvironmentManager.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public FactoryHelpCenter()
        {
        }

        /// <summary>
        /// Returns the IHelpCenter instance depending on the repository type
        /// </summary>
        /// <param name="index">part index of the repository to download</param>
        /// <param name="total">Part total to download</param>
        /// <param name="strLocalRepository">The repository string which could be LOCAL or SUPPORTCENTER</param>
        /// <returns>IHelpCenter instance</returns>
        public IProcess GetHelpCenter(int index, int total, String strLocalRepository, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate, Boolean forDockFirmware = false, Boolean isNeedCmdFilter = true)
        {
            IProcess process = null;

            if (strLocalRepository == SUPPORTCENTER)
            {
                // Factorize instantiation of Help Center which is a Restful web api
                process = new HelpCenterQuestProcess(index, total, sfDelegate, forDockFirmware);
            }
            else
            {
                // Factorize instantiation of Help Center with local storage based on index repository
                // which must be downloaded first
                process = new HelpCenterIndexRepositoryProcess(index, total, strLocalRepository, sfDelegate, forDockFirmware, isNeedCmdFilter);
            }

            return process;
        }
    }
}
