using System;
using Rendavan.Engine.Process;
using Rendavan.Environment;

namespace Rendavan.Engine
{
    /// <summary>
    /// Helps building a repository or a local file downloader process
    /// </summary>
    public class FactoryFileDownloader
    {
        //Contants
        private const String STR_SUPPORTCENTER = "SUPPORTCENTER";
        private const String LOCAL = "LOCAL";
        private const String SUPPORTCENTER = "SUPPORTCENTER";

        /// <summary>
        /// Types of download
        /// </summary>
        public enum Download_Type
        {
            XML,
            None,
        }

        private Download_Type downloadType = Download_Type.None;
        //Environment manager
        EnvironmentManager env = EnvironmentManager.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public FactoryFileDownloader(Download_Type type = Download_Type.None)
        {
            downloadType = type;
        }

        /// <summary>
        /// Returns the an IFileRepository instance
        /// </summary>
        /// <param name="strLocalRepository">The repository type</param>
        /// <returns>IFileRepository instance</returns>
        public IProcess GetFileDownloader(String strLocalRepository)
        {
            IProcess process = null;

            if (strLocalRepository == SUPPORTCENTER)
            {
                process = new HttpsFileDownloaderProcess(downloadType);
            }
            else
            {
                process = new IndexRepositoryDownloaderProcess(strLocalRepository);
            }

            return process;
        }
    }
}
