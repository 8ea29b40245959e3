using System.IO;
using Rendavan.FileDownloader;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Xunit;

namespace Tests.Rendavan
{
    public class FileDownloaderTests
    {
        private static FileToDownloadBean Bean(string root, string crc)
        {
            string repo = Path.Combine(root, "repo", "pkg1");
            Directory.CreateDirectory(repo);
            File.WriteAllText(Path.Combine(repo, "setup.exe"), "installer bytes");
            return new FileToDownloadBean
            {
                ServerPath = Path.Combine(repo, "setup.exe"),
                LocalPath = Path.Combine(root, "local", "pkg1", "setup.exe"),
                CRC = crc,
                Size = 15,
                RepositoryLocation = string.Empty
            };
        }

        // The local-repository download: the file is copied block by block through the temp
        // file, moved into place (MoveFileEx stand-in) and checked against the package's hash.
        [Fact]
        public void LocalRepositoryFileIsCopiedThroughTheTempFile()
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            FileToDownloadBean bean = Bean(root, null);
            bean.CRC = CrcGenerator.GetSHA256Hash(bean.ServerPath);
            long reported = 0;
            try
            {
                new LocalDownload(null) { BlockSize = 4 }.StartDownload(new FileDownloadInfo(bean), n => reported += n);

                Assert.Equal(15, reported);
                Assert.Equal("installer bytes", File.ReadAllText(bean.LocalPath));
                Assert.Equal(DownloadStatus.DOWNLOAD_OK, bean.Status);
                Assert.False(File.Exists(bean.LocalPath + ".$tmp"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // A file already at the local path is kept only when its hash matches; else it is
        // recorded as failed and fetched again.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CachedFileIsKeptOnlyWithItsHash(bool match)
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            FileToDownloadBean bean = Bean(root, null);
            bean.CRC = CrcGenerator.GetSHA256Hash(bean.ServerPath);
            Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
            File.WriteAllText(bean.LocalPath, match ? "installer bytes" : "other bytes");
            try
            {
                new LocalDownload(null).StartDownload(new FileDownloadInfo(bean), null);

                Assert.Equal("installer bytes", File.ReadAllText(bean.LocalPath));
                Assert.Equal(!match, EnvironmentUtilities.IsCrcFailedFile(bean.LocalPath));
                Assert.Equal(match ? DownloadStatus.DOWNLOAD_IGNORED : DownloadStatus.DOWNLOAD_OK, bean.Status);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void MissingRepositoryFileFails()
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            FileToDownloadBean bean = Bean(root, "AB");
            File.Delete(bean.ServerPath);
            FileDownloadInfo info = new FileDownloadInfo(bean);
            try
            {
                Assert.ThrowsAny<System.Exception>(() => new LocalDownload(null).StartDownload(info, null));
                Assert.Equal(FileDownloadStatus.NotFoundAlready, info.DlStatus);
                Assert.Equal(DownloadStatus.DOWNLOAD_ERR, bean.Status);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // A UNC repository reached through the connector: a copy that fails there (the file is
        // gone) is reported as failed, not finished.
        [Fact]
        public void FailedConnectorCopyIsNotFinished()
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            FileToDownloadBean bean = Bean(root, null);
            bean.RepositoryLocation = "\\\\" + root.TrimStart('/').Replace('/', '\\');
            File.Delete(bean.ServerPath);
            FileDownloadInfo info = new FileDownloadInfo(bean);
            try
            {
                Assert.ThrowsAny<System.Exception>(() => new LocalDownload(null).StartDownload(info, null));
                Assert.Equal(FileDownloadStatus.Failed, info.DlStatus);
            }
            finally
            {
                global::Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector = false;
                Directory.Delete(root, true);
            }
        }

        // The BITS path: the job is handed to the BITS wrapper, here fetching from the local server.
        [Fact]
        public void BitsDownloadFetchesFromTheServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "pkg1"));
            File.WriteAllText(Path.Combine(root, "pkg1", "setup.exe"), "installer bytes");
            using (Stubs.Servers.LocalWebServer server = new Stubs.Servers.LocalWebServer(root))
            {
                FileToDownloadBean bean = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/setup.exe", LocalPath = Path.Combine(root, "local", "setup.exe"), Size = 15 };
                FileDownloadInfo info = new FileDownloadInfo(bean);
                try
                {
                    new BitsDownload(new global::Telrevex.ConnectionSettings.ConnectionSettingsBean { ConnectionType = global::Telrevex.ConnectionSettings.CONNECTION_TYPE.DIRECT }).StartDownload(info, null);

                    Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
                    Assert.Equal("installer bytes", File.ReadAllText(bean.LocalPath));
                }
                finally
                {
                    Directory.Delete(root, true);
                }
            }
        }
    }
}
