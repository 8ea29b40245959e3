using System.Collections;
using Rendavan.Beans;
using Telrevex.FileDownloader;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Downloads the readme (Readme true) or licence files of the requested updates from the
    /// repository each update came from. With ignoreCrcSize the files are taken without their
    /// CRC check.
    /// </summary>
    public class DocsDownloadTask : Task
    {
        private const string SUPPORTCENTER = "SUPPORTCENTER";

        private readonly bool ignoreCrcSize;

        public bool Readme { get; set; }

        public override string Name
        {
            get { return "DocsDownloadTask"; }
        }

        public DocsDownloadTask(bool ignoreCrcSize)
        {
            this.ignoreCrcSize = ignoreCrcSize;
        }

        public override void PreTask()
        {
            this.Session.SessionState = this.Readme ? Session.State.VIEW_README : Session.State.VIEW_LICENSE;
            string repository = SUPPORTCENTER;
            if (this.Request != null && this.Request.Count > 0)
            {
                Update update = (Update)this.Request[0];
                if (update.ServerURL != null && !update.ServerURL.ToUpper().StartsWith("HTTP"))
                {
                    repository = update.RepositoryLocation ?? update.ServerURL;
                }
                if (this.ignoreCrcSize)
                {
                    foreach (Update u in this.Request)
                    {
                        foreach (FileToDownloadBean file in (this.Readme ? u.GetReadmeFiles() : u.GetLicenseFiles()))
                        {
                            file.CRC = string.Empty;
                        }
                    }
                }
            }
            this.ProcessList = new ArrayList { new FactoryFileDownloader().GetFileDownloader(repository) };
        }

        public override void PostTask()
        {
        }
    }
}
