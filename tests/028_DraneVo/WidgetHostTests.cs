using DraneVo.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using WidgetShared;
using WidgetShared.Utilities;
using Xunit;

namespace Tests.DraneVo
{
    public class WidgetHostTests
    {
        private static readonly int HostPort = StartHost();

        private static int StartHost()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("EVRITRA_WIDGET_HOST_RPC_PORT", port.ToString());
            Assert.True(WidgetHostRpcHelper.Instance.StartRpcServer());
            return port;
        }

        [Fact]
        public void AddinReloadCommandReachesTheHostWindow_UnknownCommandIsRefused()
        {
            Assert.NotEqual(0, HostPort);
            var reloaded = 0;
            WidgetHostContracthandler.Instance.RegisterReloadUIHandler(() => reloaded++);

            var ok = Response.FromJson(WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForHostControl, AddinConstant.ReloadUIKey));
            var unknown = Response.FromJson(WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForHostControl, "Nothing"));

            Assert.Equal(0, ok.ErrorCode);
            Assert.Equal(1, reloaded);
            Assert.Equal(-1, unknown.ErrorCode);
        }

        [Fact]
        public async System.Threading.Tasks.Task ThemeEventIsPassedOnAndKeptAsVantagePreference()
        {
            Assert.NotEqual(0, HostPort);
            string received = null;
            WidgetHostContracthandler.Instance.RegisterVantageThemeChanagedHandler(p => received = p);

            var response = Response.FromJson(WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForCustomerEvent,
                WidgetHostContracthandler.VantageThemeChangedEvent, "{\"mode\":\"dark\"}"));

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("{\"mode\":\"dark\"}", received);
            Assert.Equal(ThemeMode.Dark, await ThemeHelper.GetVantageThemePreference());
            Assert.True(await ThemeHelper.IsDarkMode());
        }

        [Fact]
        public void InterceptorServesUiFilesFromTheLocalPackageOnly()
        {
            var zip = Path.Combine(Path.GetTempPath(), "028t-" + Guid.NewGuid().ToString("N"), "wui-testwidget.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("index.html").Open()))
            {
                writer.Write("<html>local</html>");
            }
            WidgetHostUiHelper.GetInstance().ListUiFilelocationPath.Add(zip);
            var interceptor = WebView2RequestInterceptor.GetInstance();
            interceptor.ResetContent();

            using (var page = interceptor.ReadLocalFile("https://vantage.csw.evritra.com/v1/web/testwidget/default/", out var name))
            {
                Assert.Equal("index.html", name);
                Assert.Equal("<html>local</html>", new StreamReader(page).ReadToEnd());
            }
            Assert.Null(interceptor.ReadLocalFile("https://vantage.csw.evritra.com/v1/web/testwidget/default/missing.js", out _));
            Assert.Null(interceptor.ReadLocalFile("https://elsewhere.example/v1/web/testwidget/default/", out _));
            interceptor.ResetContent();
        }

        [Fact]
        public void TheShippedUiConfigAndPackageLetTheContainerWidgetStart()
        {
            // As the service does, BatteryWidgetAddin's shipped cloud settings go to its data folder.
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var settings = Path.Combine(VantageConfigUtil.AddinConfigRoot, "BatteryWidgetAddin", "cloudsettings.json");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            File.Copy(Path.Combine(bin, "cloudsettings", "BatteryWidgetAddin.json"), settings, true);
            var offline = Path.Combine(PathUtil.GetWidgetHostDir(), "offline");
            if (!Directory.Exists(offline))
            {
                // Run from a shadow copy: the shipped package goes beside it, as the build puts it beside DraneVo.
                Directory.CreateDirectory(offline);
                foreach (var file in Directory.GetFiles(Path.Combine(bin, "offline")))
                    File.Copy(file, Path.Combine(offline, Path.GetFileName(file)));
            }
            AddinEnvironment.Setup("BatteryWidgetAddin");
            WebView2RequestInterceptor.GetInstance().ResetContent();

            Assert.True(WidgetHostUiHelper.GetInstance().IsUiResourceOk("containerwidget"));
            using (var page = WebView2RequestInterceptor.GetInstance().ReadLocalFile("https://vantage.csw.evritra.com/v1/web/containerwidget/default/", out _))
            {
                Assert.Contains("<html>", new StreamReader(page).ReadToEnd());
            }
        }
    }
}
