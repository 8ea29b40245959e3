/*
 * Downloader configured once through Initialize, which takes its sizes, limits and wait times as
 * strings; it then serves Download calls with or without a progress delegate and halts on Stop.
 */
using Telrevex.ConnectionSettings;
using Telrevex.UNC_Authenticator;

namespace Telrevex.FileDownloader
{
    public interface IGeneralDownloader 
    {        
        bool Initialize(IConnectionSettings isetting, string[] pkgDomains, string httpsBlockSize, string httpsRetryLimit, string httpsRetryWaitTime, string httpsAgent, string localBlockSize, IUncAuthenticator iunc);
        bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate);
        bool Download(FileToDownloadBean bean);
        void Stop();
    }
}
