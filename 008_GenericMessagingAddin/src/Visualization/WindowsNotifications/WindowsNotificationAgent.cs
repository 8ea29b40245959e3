/*
 * Shows a message as a Windows toast built from the message's XML template and reports how the
 * toast ended. DisplayMessageAsync checks the template, app user model id and package family name,
 * turns the message's timespan into an expiry, and calls ShowModernToastAsync. That method adds
 * the session id to the template's notificationId parameters, loads the template as XML and awaits
 * the toast outcome. The outcome then goes to MessageCloseReasonManager and ToastMetricsHelper,
 * which record a close reason and fill in result details. Display metrics are sent on every path
 * from the finally block, and expired toasts are also added to the notification center.
 */
using Evritra.Modern.Notifications.Toast;
using Evritra.Modern.Notifications.Toast.Templates;
using Evritra.VantageService.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Services.NotificationCenter;
using GenericMessagingAddin.Utilities;
using System.Text.RegularExpressions;

namespace GenericMessagingAddin.Visualization.WindowsNotifications
{
    public class WindowsNotificationAgent : INotificationDisplayAgent
    {
        /// <summary>
        /// Carries the display result together with the toast's activation arguments and the
        /// details that the metrics helpers read and adjust.
        /// </summary>
        public struct ModernDisplayResult
        {
            public DisplayResult Result { get; set; }
            public string Args { get; set; }
            public DisplayResultDetails Details { get; set; }
        }

        /// <summary>
        /// ShowModernToastAsync sets Shown, UserAction and MessageCenter. DisplayMessageAsync sets
        /// ShowLocation after the close-reason helper has updated the details by reference.
        /// </summary>
        public struct DisplayResultDetails
        {
            public bool Shown { get; set; }
            public bool DND { get; set; }
            public UserActionType UserAction { get; set; }
            public bool MessageCenter { get; set; }
            public bool ActionCenter { get; set; }
            public string ClickArea { get; set; }
            public string ShowLocation { get; set; }
        }

        //NOTE: Lazy<T> implementation is Thread safe, so we don't need SyncLock or something
        private static readonly Lazy<WindowsNotificationAgent> Instance = new Lazy<WindowsNotificationAgent>(() => new WindowsNotificationAgent());

        private WindowsNotificationAgent()
        {
        }

        public static WindowsNotificationAgent GetInstance()
        {
            return Instance.Value;
        }

        public async Task<DisplayResult> DisplayMessageAsync(Message message, CancellationToken cancelToken)
        {
            // Initialized so the variable is definitely assigned for the finally block; every path
            // below replaces this value.
            ModernDisplayResult toastResult = new ModernDisplayResult() { Result = DisplayResult.Unknown };
            try
            {
                //Make sure template exists
                if (string.IsNullOrWhiteSpace(message.TemplateData))
                {
                    LogUtil.Logger.Error($"Message {message.Id} has invalid template data");
                    toastResult = new ModernDisplayResult() { Result = DisplayResult.Invalid };
                    // Returning from inside try still runs the finally block, so invalid messages
                    // are also reported to metrics.
                    return toastResult.Result;
                }
                if (string.IsNullOrWhiteSpace(message.AppUserModelId) || string.IsNullOrWhiteSpace(message.PackageFamilyName))
                {
                    LogUtil.Logger.Error($"Message {message.Id} has invalid parameters");
                    toastResult = new ModernDisplayResult() { Result = DisplayResult.Invalid };
                    return toastResult.Result;
                }

                //1. Parse timespan
                TimeSpan defaultTimeout = new TimeSpan(1, 0, 0, 0);     //1-day timeout
                TimeSpan buffer = defaultTimeout;
                // The format is days:hours:minutes:seconds, so '2:3:00:00' is 2 days 3 hours. A
                // value that fails to parse, is under 10 seconds or is over 31 days falls back to
                // one day.
                if (!TimeSpan.TryParseExact(message.Timespan, "d\\:h\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture, out buffer) || buffer.TotalSeconds < 10.0 || buffer.TotalDays > 31.0)
                {
                    LogUtil.Logger.Warn($"Message {message.Id} has invalid timespan data ({message.Timespan}). Will use default");
                    buffer = defaultTimeout;
                }

                //2. Construct toast xml by ToastTemplateType
                toastResult = await ShowModernToastAsync(message, buffer, cancelToken);

                // The close reason is derived from the toast result and stored under the message
                // Id before the metrics helper rewrites the result details from it.
                MessageCloseReason closeReason = MessageCloseReasonManager.GetInstance().IdentifyAndSaveClosureReason(message.Id, toastResult);
                ToastMetricsHelper.GetInstance().SetResultDetailsFromCloseReason(closeReason, ref toastResult, false);
                // Details is a struct property, so it is copied out, changed and assigned back;
                // assigning toastResult.Details.ShowLocation directly would not compile.
                DisplayResultDetails resultDetails = toastResult.Details;
                resultDetails.ShowLocation = "Desktop";
                toastResult.Details = resultDetails;

                ToastMetricsHelper.GetInstance().SendMessageClickedMetrics(message, closeReason, toastResult);

            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Error($"WinNotifyAgent: Exception displaying notification {message.Id}. ErrMsg:{ex.Message}");
                toastResult = new ModernDisplayResult() { Result = DisplayResult.Error };
            }
            finally
            {
                // Runs after success, early returns and exceptions alike; an exception thrown here
                // is not caught by this method.
                await ToastMetricsHelper.GetInstance().SendMessageDisplayResultMetrics(message, toastResult, true);
            }

            return toastResult.Result;
        }

        /// <summary>
        /// Inserts telemetry_sessionId before every notificationId= in the template, ignoring case.
        /// For example, with session 'S1', 'a?notificationId=7' becomes
        /// 'a?telemetry_sessionId=S1&amp;amp;notificationId=7'. The separator is written as
        /// &amp;amp; because the template is XML.
        /// </summary>
        private string AddSessionIdIntoTemplateData(string sessionId, string template)
        {
            //put sessionId before notificationId as a group. both URL plugin could use it.
            if (string.IsNullOrEmpty(template) || string.IsNullOrEmpty(sessionId)) { return template; }
            string originalParam = "notificationId=";
            string replaceWithParam = "telemetry_sessionId=" + sessionId + "&amp;notificationId=";
            RegexOptions options = RegexOptions.IgnoreCase;
            return Regex.Replace(template, originalParam, replaceWithParam, options);
        }

        private async Task<ModernDisplayResult> ShowModernToastAsync(Message message, TimeSpan timeSpan, CancellationToken cancelToken)
        {
            // Cancellation is checked once before the toast is built; the token is also passed to
            // ShowAsync.
            if (cancelToken.IsCancellationRequested)
            {
                return new ModernDisplayResult() { Result = DisplayResult.Canceled };
            }
            
            //1. Construct modern toast template
            message.TemplateData = AddSessionIdIntoTemplateData(message.SessionId, message.TemplateData);

            // LoadXml throws on malformed template XML, and that exception reaches
            // DisplayMessageAsync's catch and becomes Error.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(message.TemplateData);
            CustomToastXmlTemplate toastTemplate = new CustomToastXmlTemplate(xmlDocument);

            //2. Configuration expiration and AppUserModelId
            var appUserModelId = message.AppUserModelId;
            // The toast expires at the current time plus the timespan validated by the caller.
            var configuration = new ModernToast.ToastConfiguration(appUserModelId, DateTimeOffset.Now.Add(timeSpan));

            //3. Register activated event and display the modern toast
            var result = await new ModernToast(toastTemplate, configuration).ShowAsync(cancelToken);
            // A null toast result is treated as an error with empty details.
            if (result == null)
            {
                return new ModernDisplayResult() { Result = DisplayResult.Error };
            }

            bool messageCenterResult = false;

            switch (result.CompletionReason)
            {
                //4. Take action based on the result
                case ModernToast.ToastResult.ToastCompleteReason.Activated:
                    return new ModernDisplayResult()
                    {
                        Result = DisplayResult.DisplayedAndClicked,
                        Args = result.ResultArguments,
                        Details = new DisplayResultDetails() { Shown = true }
                    };

                case ModernToast.ToastResult.ToastCompleteReason.Dismissed:
                    return new ModernDisplayResult()
                    {
                        Result = DisplayResult.DisplayedAndDismissed,
                        Args = result.ResultArguments,
                        Details = new DisplayResultDetails() { Shown = true, UserAction = UserActionType.XButton}
                    };

                case ModernToast.ToastResult.ToastCompleteReason.Expired:
                    // Only expired toasts are added to the notification center, and whether that
                    // succeeded is recorded in MessageCenter while the result stays Displayed.
                    messageCenterResult = NotificationCenterAgent.GetInstance().AddNotification(message, result.CompletionReason.ToString());
                    return new ModernDisplayResult()
                    {
                        Result = DisplayResult.Displayed,
                        Args = result.ResultArguments,
                        Details = new DisplayResultDetails() { Shown = true, MessageCenter = messageCenterResult }
                    };

                // Failed and any completion reason not listed here both give Error with empty
                // details.
                case ModernToast.ToastResult.ToastCompleteReason.Failed:
                    return new ModernDisplayResult() { Result = DisplayResult.Error };

                default:
                    return new ModernDisplayResult() { Result = DisplayResult.Error };
            }
        }
    }
}
