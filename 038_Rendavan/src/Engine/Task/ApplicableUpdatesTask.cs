using System.Collections;
using Rendavan.Engine.Process;
using Rendavan.Environment;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Search for applicable updates. For each repository (SUPPORTCENTER or a local/UNC folder)
    /// it lists the candidate updates and downloads their descriptors; the lists are merged, the
    /// descriptors loaded, declined and deferred updates marked, updates out of the catalogs
    /// dropped, external files downloaded, then the updates recognized and deduplicated.
    /// </summary>
    public class ApplicableUpdatesTask : Task
    {
        private const string SUPPORTCENTER = "SUPPORTCENTER";

        private readonly bool forDownload;

        private readonly bool isCmdNeedFilter;

        public override string Name
        {
            get { return "ApplicableUpdatesTask"; }
        }

        public ApplicableUpdatesTask(bool forDownload, bool isCmdNeedFilter)
        {
            this.forDownload = forDownload;
            this.isCmdNeedFilter = isCmdNeedFilter;
        }

        /// <summary>
        /// A repository that fails is skipped so the other repositories still give their updates.
        /// </summary>
        protected override bool IsContinued(IProcess iprocess)
        {
            return iprocess is HelpCenterIndexRepositoryProcess || iprocess is IndexRepositoryDownloaderProcess;
        }

        public override void PreTask()
        {
            string[] repositories = EnvironmentManager.Instance.AryStrLocalRepositories;
            if (repositories == null || repositories.Length == 0)
            {
                repositories = new string[] { SUPPORTCENTER };
            }
            ArrayList list = new ArrayList();
            SessionStorageProcess storage = new SessionStorageProcess(repositories.Length);
            for (int i = 0; i < repositories.Length; i++)
            {
                list.Add(new FactoryHelpCenter().GetHelpCenter(i + 1, repositories.Length, repositories[i], this.spDelegate, false, this.isCmdNeedFilter));
                list.Add(new FactoryFileDownloader(FactoryFileDownloader.Download_Type.XML).GetFileDownloader(repositories[i]));
                list.Add(storage);
            }
            list.Add(new DescriptorLoaderProcess(this.spDelegate));
            list.Add(new PackageDescriminatorProcess());
            list.Add(new ObsoleteUpdateCleanUpProcess(FileCleanType.RemovePackagesNotInCatalog));
            foreach (string repository in repositories)
            {
                list.Add(new FactoryFileDownloader().GetFileDownloader(repository));
            }
            list.Add(new PackageRecognizerProcess());
            list.Add(new CleanUpProcess());
            this.ProcessList = list;
        }

        public override void PostTask()
        {
        }
    }
}
