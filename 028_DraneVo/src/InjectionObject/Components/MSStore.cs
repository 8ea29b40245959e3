/*
 * Exposes Store, Feedback Hub and mail actions through COM. Each asynchronous method starts its
 * work off the calling thread. It reports the outcome by passing a value to the supplied script
 * callback, through COMHelper and the UI dispatcher given to the constructor; nothing is returned
 * directly. The Feedback Hub support check reuses the installed-app check with a fixed package
 * family name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using WidgetShared.Utilities;
using Windows.Foundation.Metadata;
using Windows.System;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class MSStore
    {
        private IVantageUiDispatcher uiDispatcher = null;
        /// <summary>
        /// Used only as a probe URI: asking whether a given package can handle it shows whether
        /// that package is present.
        /// </summary>
        private static readonly Uri DummyUri = new Uri("mailto:dummy@vendor.example");
        private static readonly Uri FeedbackhubUri = new Uri("windows-feedback:///?appid=E046963F.EvritraCompanion_k1h2ywk1493x8!App");
        private static readonly Uri MsStorePrdVantage = new Uri("ms-windows-store://review/?ProductId=9wzdncrfj4mv");
        private static readonly string Feedbackhubpfn = "Microsoft.WindowsFeedbackHub_8wekyb3d8bbwe";
        public MSStore(IVantageUiDispatcher dispather)
        {
            uiDispatcher = dispather;
        }

        /// <summary>
        /// Available and NotSupported both mean the package exists, since NotSupported only says it
        /// won't handle this URI. Every other status and any exception report false. The callback
        /// always runs, with true or false.
        /// </summary>
        public void IsAppInstalledAsync(string packageFamilyName, object callback)
        {
            Task.Run(async () =>
            {
                var isInstalled = false;
                try
                {
                    var item = await Windows.System.Launcher.QueryUriSupportAsync(DummyUri, Windows.System.LaunchQuerySupportType.Uri, packageFamilyName);

                    if (item == LaunchQuerySupportStatus.Available || item == LaunchQuerySupportStatus.NotSupported)
                    {
                        isInstalled = true;
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Info($"Error checking if app {packageFamilyName} is installed. Error: {e}");
                }
                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, isInstalled);
            });
        }


        /// <summary>
        /// ContinueWith hands over the finished task, so the callback gets that task object rather
        /// than its bool launch result. The same holds for LaunchMSFeedback and EmailToEvritra.
        /// </summary>
        public void LaunchMSStoreToVantageAsync(object callback)
        {
            Launcher.LaunchUriAsync(MsStorePrdVantage).AsTask().ContinueWith((result) =>
            {
                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, result);
            });
        }

        /// <summary>
        /// True when version 1.0 or later of the Store API contract is present, the contract whose
        /// types LaunchMSStoreRatingAsync uses.
        /// </summary>
        public bool IsMSStoreRatingSupported()
        {
            return ApiInformation.IsApiContractPresent("Windows.Services.Store.StoreContract", 1, 0);
        }

        public void LaunchMSStoreRatingAsync(object callback)
        {
            Task.Run(async () =>
            {
                var result = "failed";
                try
                {
                    var storeContext = Windows.Services.Store.StoreContext.GetDefault();
                    // The reply text is matched without regard to case. Text containing "success"
                    // yields "success"; otherwise text containing "aborted" yields "aborted". No
                    // result, any other text or an exception leaves "failed".
                    var storeRequestResult = await Windows.Services.Store.StoreRequestHelper.SendRequestAsync(storeContext, (uint)16, string.Empty);

                    if (storeRequestResult?.Response.ToLower().Contains("success") == true)
                        result = "success";
                    else if (storeRequestResult?.Response.ToLower().Contains("aborted") == true)
                        result = "aborted";
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error($"{e.Message}");
                }            

                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, result);  
            });
        }

        public void IsFeedbackHubSupported(object callback)
        {
            IsAppInstalledAsync(Feedbackhubpfn, callback);
        }

        public void LaunchMSFeedback(object callback)
        {
            Launcher.LaunchUriAsync(FeedbackhubUri).AsTask().ContinueWith((result) =>
            {
                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, result);
            });
        }

        public void EmailToEvritra(object callback)
        {
            string toaddress = "feedback@vendor.example";
            // Spaces are already percent-encoded so the subject survives inside the mailto URI.
            string subject = "vantage%203%20program%20feedback";
            var uri = new Uri($"mailto:{toaddress}?subject={subject}");
            Launcher.LaunchUriAsync(uri).AsTask().ContinueWith((result) =>
            {
                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, result);
            });
        }
    }
}
