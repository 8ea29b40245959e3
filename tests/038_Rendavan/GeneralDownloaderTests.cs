using System.IO;
using Rendavan.FileDownloader;
using Telrevex.FileDownloader;
using Xunit;

namespace Tests.Rendavan
{
    [Collection("Rendavan engine")]
    public class GeneralDownloaderTests
    {
        // The general downloader: an http(s) server path goes to the HTTPS downloader (BITS only
        // when its policy enables it), which fetches through the temp file; a missing file fails.
        [Fact]
        public void GeneralDownloaderFetchesFromTheServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "h8dl" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "pkg1"));
            File.WriteAllText(Path.Combine(root, "pkg1", "setup.exe"), "installer bytes");
            using (Stubs.Servers.LocalWebServer server = new Stubs.Servers.LocalWebServer(root))
            {
                FileToDownloadBean bean = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/setup.exe", LocalPath = Path.Combine(root, "local", "setup.exe"), Size = 15 };
                FileToDownloadBean missing = new FileToDownloadBean { ServerPath = server.BaseUrl + "pkg1/none.exe", LocalPath = Path.Combine(root, "local", "none.exe"), Size = 15 };
                long reported = 0;
                try
                {
                    GeneralDownloader downloader = new GeneralDownloader();
                    downloader.Download(bean, n => reported += n);

                    Assert.Equal("installer bytes", File.ReadAllText(bean.LocalPath));
                    Assert.Equal(15, reported);
                    downloader.Download(missing);
                    Assert.Equal(DownloadStatus.DOWNLOAD_ERR, missing.Status);
                    Assert.False(File.Exists(missing.LocalPath));
                }
                finally
                {
                    Directory.Delete(root, true);
                }
            }
        }
    }
}
