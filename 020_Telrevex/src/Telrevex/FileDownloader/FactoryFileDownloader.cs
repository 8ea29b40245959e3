using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// Gives the downloader for a transfer: a share copy for repositories on a share or disk, otherwise a
    /// direct web request.
    /// </summary>
    public static class FactoryFileDownloader
    {
        public static IFileDownloader GetInstance(ConnectionSettingsBean connection, DownloaderMethod method, DownloaderType type)
        {
            switch (type)
            {
                case DownloaderType.LOCAL:
                case DownloaderType.UNC:
                case DownloaderType.SHARED_REPOSITORY:
                    return new IndexRepositoryFileDownloader { connectionSettingsBean = connection };
            }
            return new DirectFileDownloader { connectionSettingsBean = connection, Method = method.ToString() };
        }
    }
}
