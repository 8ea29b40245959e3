/*
 * Lets a COM client launch URIs, and ask whether a URI can be handled, through the Windows
 * Launcher. Both methods return at once and do their work on a thread-pool task. The outcome
 * reaches script only through resultCallback, via a COMHelper on the stored dispatcher. A string
 * that is not an absolute URI is reported through the callback without calling the Launcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.System;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class LauncherWrapper
    {
        private IVantageUiDispatcher uiDispatcher;

        public LauncherWrapper(IVantageUiDispatcher dispather)
        {
            uiDispatcher = dispather;
        }

        public void LaunchUriAsync(string uri, string targetApplicationPackageFamilyName = null, object resultCallback = null)
        {
            // Despite the Async name this returns void, so callers get nothing back except through
            // the callback.
            Task.Run(async () =>
            {
                Uri parsedUri;
                // UriKind.Absolute rejects relative strings such as "settings" but accepts
                // scheme-only forms such as "ms-settings:"; a rejected string sends false.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out parsedUri))
                {
                    COMHelper errorHelper = new COMHelper(this.uiDispatcher);
                    errorHelper.InvokeJsCallBack(resultCallback, new object[] { false });
                    return;
                }

                // A null or empty family name lets Windows pick the default handler; otherwise the
                // launch is aimed at that package.
                if (!string.IsNullOrEmpty(targetApplicationPackageFamilyName))
                {
                    LauncherOptions launcherOptions = new LauncherOptions()
                    {
                        TargetApplicationPackageFamilyName = targetApplicationPackageFamilyName
                    };

                    var result = await Launcher.LaunchUriAsync(
                        new Uri(uri),
                        launcherOptions);

                    COMHelper comHelper = new COMHelper(this.uiDispatcher);
                    comHelper.InvokeJsCallBack(resultCallback, new object[] { result });
                }
                else
                {
                    var result = await Launcher.LaunchUriAsync(
                        new Uri(uri));

                    COMHelper comHelper = new COMHelper(this.uiDispatcher);
                    comHelper.InvokeJsCallBack(resultCallback, new object[] { result});
                }
            });
        }

        public void QueryUriSupportAsync(string uri, int queryType, string packageFamilyName, object resultCallback = null)
        {
            Task.Run(async () =>
            {
                Uri parsedUri;
                if (!Uri.TryCreate(uri, UriKind.Absolute, out parsedUri))
                {
                    COMHelper errorHelper = new COMHelper(this.uiDispatcher);
                    // Invalid input is reported as LaunchQuerySupportStatus.Unknown rather than
                    // false, matching the type the query itself returns.
                    errorHelper.InvokeJsCallBack(resultCallback, new object[] { LaunchQuerySupportStatus.Unknown });
                    return;
                }

                // queryType is cast to LaunchQuerySupportType, where 0 means Uri and 1
                // UriForResults.
                var result = await Launcher.QueryUriSupportAsync(parsedUri, (LaunchQuerySupportType)queryType, packageFamilyName);
                COMHelper comHelper = new COMHelper(this.uiDispatcher);
                comHelper.InvokeJsCallBack(resultCallback, new object[] { result });
            });
        }
    }
}
