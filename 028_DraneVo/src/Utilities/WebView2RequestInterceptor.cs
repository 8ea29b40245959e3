using DraneVo.Config;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WidgetShared.Utilities;

namespace DraneVo.Utilities
{
    /// <summary>
    /// Serves the web UI from the local UI packages: a request under ConfigAgent.BaseUrlPrefix,
    /// "<app>/default/<file>", is answered from the file of that path in the package
    /// "wui-<app>.zip" that WidgetHostUiHelper chose (index.html for a folder). A file that no
    /// package holds goes on to the network, and the page is then no longer offline.
    /// </summary>
    public class WebView2RequestInterceptor
    {
        private static readonly WebView2RequestInterceptor Instance = new WebView2RequestInterceptor();

        private readonly Dictionary<string, ZipArchive> _packages = new Dictionary<string, ZipArchive>(StringComparer.OrdinalIgnoreCase);

        private WebView2RequestInterceptor()
        {
        }

        public static WebView2RequestInterceptor GetInstance()
        {
            return Instance;
        }

        public string UiName { get; set; }

        public bool IsInOfflineMode { get; set; }

        public bool UntrustedNetwork { get; set; }

        public void OnWebResourceRequested(CoreWebView2 sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            try
            {
                var content = ReadLocalFile(args.Request.Uri, out var fileName);
                if (content == null)
                {
                    if (ConfigAgent.IsTrustedDomain(args.Request.Uri))
                    {
                        IsInOfflineMode = false;
                    }
                    return;
                }

                UntrustedNetwork = false;
                args.Response = sender.Environment.CreateWebResourceResponse(content, 200, "OK", "Content-Type: " + MimeType(fileName));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Intercept " + args?.Request?.Uri + " error: " + ex.Message);
            }
        }

        /// <summary>
        /// The bytes of the local file for uri, or null when it is not a web UI address or no
        /// package holds it.
        /// </summary>
        public Stream ReadLocalFile(string uri, out string fileName)
        {
            fileName = null;
            if (!ConfigAgent.IsTrustedDomain(uri))
            {
                return null;
            }

            var relative = new Uri(uri).AbsolutePath.Substring(new Uri(ConfigAgent.BaseUrlPrefix).AbsolutePath.Length);
            var parts = relative.Split(new[] { '/' }, 3);
            if (parts.Length < 2 || string.IsNullOrEmpty(parts[0]))
            {
                return null;
            }

            var app = parts[0].EndsWith("widget", StringComparison.Ordinal) ? parts[0] : parts[0] + "widget";
            fileName = parts.Length < 3 || parts[2].Length == 0 || parts[2].EndsWith("/") ? (parts.Length < 3 ? string.Empty : parts[2]) + "index.html" : parts[2];
            fileName = Uri.UnescapeDataString(fileName);

            lock (_packages)
            {
                var package = OpenPackage(app);
                var entry = package?.GetEntry(fileName);
                if (entry == null)
                {
                    return null;
                }

                var content = new MemoryStream();
                using (var stream = entry.Open())
                {
                    stream.CopyTo(content);
                }
                content.Position = 0;
                return content;
            }
        }

        /// <summary>
        /// Drops the opened packages, so the next requests read the packages chosen now.
        /// </summary>
        public void Reload()
        {
            ResetContent();
        }

        public void ResetContent()
        {
            lock (_packages)
            {
                foreach (var package in _packages.Values)
                {
                    package?.Dispose();
                }
                _packages.Clear();
            }
        }

        private ZipArchive OpenPackage(string app)
        {
            if (_packages.TryGetValue(app, out var package))
            {
                return package;
            }

            var path = WidgetHostUiHelper.GetInstance().ListUiFilelocationPath
                .FirstOrDefault(p => string.Equals(Path.GetFileName(p), "wui-" + app + ".zip", StringComparison.OrdinalIgnoreCase));
            package = path == null ? null : ZipFile.OpenRead(path);
            _packages[app] = package;
            return package;
        }

        private static string MimeType(string fileName)
        {
            switch (Path.GetExtension(fileName)?.ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html";
                case ".js": case ".mjs": return "application/javascript";
                case ".css": return "text/css";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".ico": return "image/x-icon";
                case ".woff": return "font/woff";
                case ".woff2": return "font/woff2";
                default: return "application/octet-stream";
            }
        }
    }
}
