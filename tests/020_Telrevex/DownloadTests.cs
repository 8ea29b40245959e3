using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Xunit;

namespace Tests.Telrevex
{
    public class DownloadTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "telrevex-" + Guid.NewGuid().ToString("N"));

        public DownloadTests()
        {
            int port = 20000 + new Random().Next(20000);
            prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Directory.CreateDirectory(dir);
        }

        // Serves /pkg/<name> with the name as content; anything else is 404.
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string path = ctx.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes("package " + path);
                ctx.Response.StatusCode = path.StartsWith("/pkg/") ? 200 : 404;
                if (ctx.Response.StatusCode == 200)
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private DirectFileDownloader Downloader(string server, string local)
        {
            var conn = new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT };
            var bean = new FileToDownloadBean { ServerPath = server, LocalPath = local };
            return (DirectFileDownloader)FactoryFileDownloaderFor(conn, bean);
        }

        private static IFileDownloader FactoryFileDownloaderFor(ConnectionSettingsBean conn, FileToDownloadBean bean)
        {
            IFileDownloader d = FactoryFileDownloader.GetInstance(conn, DownloaderMethod.GET, DownloaderType.HTTPS);
            d.fileToDownloadBean = bean;
            return d;
        }

        [Fact]
        public void DownloadsFileFromServerAndChecksItsSha256()
        {
            string local = Path.Combine(dir, "sub", "a.exe");
            var d = Downloader(prefix + "pkg/a.exe", local);
            long reported = 0;
            d.SetDownloadDelegate(n => reported += n);
            d.StartDownload();

            Assert.Equal(200, d.ResponseStatus);
            Assert.Equal("package /pkg/a.exe", File.ReadAllText(local));
            Assert.True(reported > 0);
            Assert.True(CrcGenerator.ValidateCrc(local, CrcGenerator.GetSHA256Hash(local).ToLower(), true));
            Assert.False(CrcGenerator.ValidateCrc(local, "00", true));
        }

        [Fact]
        public void SecondDownloadFromServerIgnoringRangeGivesTheFileOnce()
        {
            // The server answers every request with the whole file (200), whatever range is asked.
            string local = Path.Combine(dir, "d.exe");
            var d = Downloader(prefix + "pkg/d.exe", local);
            d.StartDownload();
            d.StartDownload();

            Assert.Equal(200, d.ResponseStatus);
            Assert.Equal("package /pkg/d.exe", File.ReadAllText(local));
        }

        [Fact]
        public void MissingFileOnServerGives404AndNoFile()
        {
            string local = Path.Combine(dir, "b.exe");
            var d = Downloader(prefix + "none/b.exe", local);
            Assert.Throws<WebException>(() => d.StartDownload());
            Assert.Equal(404, d.ResponseStatus);
            Assert.False(File.Exists(local) && new FileInfo(local).Length > 0);
        }

        [Fact]
        public void BeanWithoutServerPathIsRefused()
        {
            var d = Downloader(null, Path.Combine(dir, "c.exe"));
            Assert.ThrowsAny<Exception>(() => d.StartDownload());
        }

        public void Dispose()
        {
            listener.Stop();
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
