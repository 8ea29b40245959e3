/*
 * Gives COM callers access to the cookies of the hosted WebView2 control, which each call reaches
 * through AppConfiguration.Instance.WebAppContainer. Reading cookies and deleting them by URL are
 * async void methods that report back by invoking a callback object through COMHelper, so their
 * errors are logged rather than thrown to the caller. Deleting a single cookie takes a JSON cookie
 * description and returns nothing. Cookies travel to and from callers as the nested Cookie type,
 * serialized with lower-case JSON names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using GarneVel.Utilities.COM;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace GarneVel.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class CookieManager
    {
        /// <summary>
        /// Every path ends in a callback: the JSON array of cookies on success, or null when the
        /// URL is null or empty, the cookie manager is missing, or an exception is caught.
        /// </summary>
        public async void GetCookiesAsync(string url, object callback)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    var resp = new List<Cookie>();
                    // A missing link anywhere in the chain (container, control or initialized
                    // core) yields null rather than throwing.
                    var cookieManager = AppConfiguration.Instance.WebAppContainer?.WebView2?.CoreWebView2?.CookieManager;
                    if (cookieManager == null)
                    {
                        LogUtil.Logger.Error("CookieManager.GetCookiesAsync: CoreWebView2.CookieManager is null.");
                        COMHelper.InvokeJsCallBack(callback, null);
                        return;
                    }

                    var cookieList = await cookieManager.GetCookiesAsync(url);
                    // Only name, value, domain and path are copied, so other cookie attributes are
                    // dropped from the reply.
                    cookieList.ForEach((cookie) =>
                    {
                        resp.Add(new Cookie(cookie.Name, cookie.Value, cookie.Domain, cookie.Path));
                    });
                    COMHelper.InvokeJsCallBack(callback, resp.ToJson());
                    return;
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("VantageAPI::GetCookies() exception: " + exception.Message);
            }
            // Reached both for a null or empty URL and after a caught exception.
            COMHelper.InvokeJsCallBack(callback, null);
        }

        public void DeleteCookies(string cookieStr)
        {
            try
            {
                // Cookie has no parameterless constructor, so Json.NET binds the JSON names to its
                // constructor parameters; the value is read but not used for deletion.
                var cookieInfo = JsonConvert.DeserializeObject<Cookie>(cookieStr);
                
                if (cookieInfo == null)
                {
                    return;
                }
                
                var coreWebView2 = AppConfiguration.Instance.WebAppContainer?.WebView2?.CoreWebView2;
                if (coreWebView2?.CookieManager != null)
                {
                    // Deletion matches by name, domain and path, so more than one cookie may go; a
                    // missing manager makes the call a silent no-op.
                    coreWebView2.CookieManager.DeleteCookiesWithDomainAndPath(
                        cookieInfo.Name, cookieInfo.Domain, cookieInfo.Path);
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("VantageAPI::DeleteCookies() exception: " + exception.Message);
            }
        }

        public async void DeleteCookiesByUrl(string url, Boolean strict, object callback)
        {
            try
            {
                var coreWebView2 = AppConfiguration.Instance.WebAppContainer?.WebView2?.CoreWebView2;
                var cookieManager = coreWebView2?.CookieManager;

                if (cookieManager == null)
                {
                    LogUtil.Logger.Error("CookieManager.DeleteCookiesByUrl: CoreWebView2.CookieManager is null.");
                    COMHelper.InvokeJsCallBack(callback);
                    return;
                }

                IEnumerable<CoreWebView2Cookie> cookieList = await cookieManager.GetCookiesAsync(url);


                // If the boolean is set, only cookies whose domain property exactly equals the hostname for the url parameter are deleted.
                if (strict)
                {
                    string host = url.Substring(url.IndexOf("//", StringComparison.Ordinal) + 2);
                    int pathIndex = host.IndexOfAny(new[] { '/', '?', '#', ':' });
                    if (pathIndex >= 0)
                    {
                        host = host.Substring(0, pathIndex);
                    }
                    // The comparison ignores case, and the filter is lazy, so it is evaluated
                    // during the foreach below.
                    cookieList = cookieList.Where((cookie) => host.Equals(cookie.Domain, StringComparison.CurrentCultureIgnoreCase));
                }

                foreach (var cookie in cookieList)
                {
                    // Each deletion is guarded on its own, so one failing cookie is logged and the
                    // rest are still deleted.
                    try
                    {
                        cookieManager.DeleteCookie(cookie);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("DeleteCookie exception: " + ex.Message);
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("VantageAPI::DeleteCookiesByUrl() exception: " + exception.Message);
            }

            // The callback gets no arguments, so callers learn only that the operation ended, not
            // what was deleted.
            COMHelper.InvokeJsCallBack(callback);
        }
        
        /// <summary>
        /// Request and reply shape for cookies; the JsonProperty names fix the lower-case keys that
        /// callers send and receive.
        /// </summary>
        public class Cookie
        {
            public Cookie(string name, string value, string domain, string path)
            {
                Name = name;
                Value = value;
                Domain = domain;
                Path = path;
            }

            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }
            [JsonProperty("domain")]
            public string Domain { get; set; }
            [JsonProperty("path")]
            public string Path { get; set; }
        }

    }
}
