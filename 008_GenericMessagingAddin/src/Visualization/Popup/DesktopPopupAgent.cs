/*
 * Shows desktop popup windows for messages whose template name selects either a generic layout or
 * one of two SLRecs variations, and turns each window's outcome into a DisplayResult.
 * DisplayMessageAsync checks the template data and routes the message to ShowDesktopMessage or
 * SLRecsDesktopMessage. Each of these converts the message's TemplateData into a UI message and
 * blocks on a MessageManager display task inside a task of its own. A button click that carries an
 * event plugin is forwarded through NotificationResponder. For SLRecs templates, a click or a
 * dismissal is also reported to an SLRecsNotificationResponder. The single instance holds one
 * semaphore, so only one SLRecs window can be open at a time.
 */
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.PayloadTypes.Messaging;
using GenericMessagingAddin.Services;
using GenericMessagingAddin.Services.Notify;
using SLRecs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent;
using GenericMessagingAddin.Services.NotificationHandler;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;
using GenericMessagingAddin.Shared.Utilities.Services;

namespace GenericMessagingAddin.Visualization.Popup
{
    public class DesktopPopupAgent: INotificationDisplayAgent
    {
        //NOTE: Lazy<T> implementation is Thread safe, so we don't need SyncLock or something
        private static readonly Lazy<DesktopPopupAgent> Instance = new Lazy<DesktopPopupAgent>(() => new DesktopPopupAgent());
        /// <summary>
        /// Used only to look up the localized app display name that becomes the generic popup's
        /// title.
        /// </summary>
        private readonly IStringLoader _stringLoader;
        //These are two desktop windows created by sitelens which don't allow us to create a new UI window until the current one is closed. 
        //Here is a hack for them. Create a SemaphoreSlim to control the SLRecs window creation.
        private readonly SemaphoreSlim _semaphoreSlimSlRecs = new SemaphoreSlim(1);

        /// <summary>
        /// Private, so the only instance is the lazily created singleton; the string loader is also
        /// obtained as a singleton.
        /// </summary>
        private DesktopPopupAgent()
        {
            _stringLoader = StringLoader.GetInstance();
        }

        public static DesktopPopupAgent GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// It may get a null result when addin fails to forward message to UI because UI is not running.
        /// It may get sitelen errors when there are SLRecs errors.
        /// </summary>
        public async Task<DisplayResult> DisplayMessageAsync(Model.Message message, CancellationToken cancelToken)
        {
            // Every path below assigns result, and both catch blocks map any exception to Error,
            // so callers get a DisplayResult rather than an exception.
            DisplayResult result;
            try
            {
                //Make sure template exists
                if (string.IsNullOrWhiteSpace(message?.TemplateData))
                {
                    // A null message also lands here, because message?.TemplateData is then null;
                    // the logged Id is then empty.
                    LogUtil.Logger.Error($"Message {message?.Id} has invalid desktop template data");
                    result = DisplayResult.Invalid;
                }
                else
                {
                    try
                    {
                        DesktopResult desktopResult = null;
                        // Template names are matched case-insensitively. A name that matches
                        // neither branch leaves desktopResult null, which the conversion below
                        // turns into Unknown.
                        if (message.TemplateName.Equals(Constants.DesktopTemplateType.Generic.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            desktopResult = await ShowDesktopMessage(message, cancelToken);
                        }
                        else if (message.TemplateName.Equals(Constants.DesktopTemplateType.SLRecsVariation1.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                 || message.TemplateName.Equals(Constants.DesktopTemplateType.SLRecsVariation2.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Both SLRecs variations take the semaphore-guarded path; only Generic
                            // goes through ShowDesktopMessage.
                            desktopResult = await SLRecsDesktopMessage(message, cancelToken);
                        }

                        //invoke plugin if RemindLater or LinkUrl is clicked
                        if (desktopResult != null && desktopResult.DesktopDisplayResult == DesktopDisplayResult.ClickedUxButton &&
                            !string.IsNullOrWhiteSpace(desktopResult.EventPlugin))
                        {
                            // The click is forwarded before the SLRecs finish notification is
                            // sent. The forward's success only affects the log line, not the
                            // returned result.
                            bool success = await ForwardClickEventToPluginAsync(desktopResult, message.Id.ToString());
                            LogUtil.Logger.Info($"Forward message's: {message.Id} click event: {desktopResult.EventParamForPlugin} to plugin: {desktopResult.EventPlugin}. Success: {success}");
                            //SLRecs has to close the window and it will still be handled in callback
                            //RemindLater directly close the window and we don't need HIFI.Core close it.
                            if (message.TemplateName.ToLowerInvariant().Contains("slrec"))
                            {
                                var slrecResponder = new SLRecsNotificationResponder();
                                // For SLRecs, the finish notification gets only the uiresult value
                                // taken from the click arguments. For example,
                                // 'a=1&uiresult=later' yields 'later', while arguments without
                                // that key are passed on unchanged.
                                slrecResponder.ReceiveNotification("finish", GetUIResultParam(desktopResult.EventParamForPlugin));
                            }
                        }
                        //invoke close if there is poll
                        else if (desktopResult != null && (desktopResult.DesktopDisplayResult == DesktopDisplayResult.Dismissed) &&
                                 !string.IsNullOrWhiteSpace(desktopResult.EventPlugin) && message.TemplateName.ToLowerInvariant().Contains("slrec"))
                        {
                            var slrecResponder = new SLRecsNotificationResponder();
                            // A dismissal only notifies SLRecs with 'close' and the raw plugin
                            // arguments; nothing is forwarded through NotificationResponder on
                            // this path.
                            slrecResponder.ReceiveNotification("close", desktopResult.EventParamForPlugin);
                        }

                        // Reached after any of the branches above, including when no template
                        // matched or neither click nor dismissal handling applied.
                        result = ConvertDesktopResultToDisplayResult(desktopResult);
                    }
                    catch (System.Exception ex)
                    {
                        // Exceptions raised inside the display tasks, including those rethrown by
                        // their Wait calls, surface through the await and end up here as Error.
                        LogUtil.Logger.Error($"WinNotifyAgent: Exception displaying desktop notification {message.Id}. ErrMsg:{ex.Message}");
                        result = DisplayResult.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"WinNotifyAgent: DisplayMessageAsync: Unexpected error when sending desktop toast. ErrMsg:{ex.Message}");
                result = DisplayResult.Error;
            }

            return result;
        }

        /// <summary>
        /// if user click remind later, the arguments are a query string holding a uiresult parameter and we are trying find the UIResult
        /// otherwise just return the arguments.
        /// </summary>
        private string GetUIResultParam(string arguments)
        {
            // ParseQueryString splits on '&' and '='. A plain value with no '=' is stored under a
            // null key, which the loop skips, so such input falls through to the final return.
            NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(arguments);

            if (nvc.Count > 0)
            {
                foreach (string key in nvc.Keys)
                {
                    // The first key equal to 'uiresult', ignoring case, wins, and only its value
                    // is returned.
                    if (key != null && key.ToLowerInvariant() == "uiresult")
                    {
                        return nvc[key];
                    }
                }
            }

            return arguments;
        }

        private Task<DesktopResult> ShowDesktopMessage(Model.Message message, CancellationToken cancelToken)
        {
            // The display work runs inside a task started with Task.Factory.StartNew, so the
            // blocking Wait below happens on that task rather than in the awaiting caller.
            return Task.Factory.StartNew(() =>
            {
                // Cancellation is checked only once, before anything is shown; the token is also
                // passed on to the display call.
                if (cancelToken.IsCancellationRequested)
                {
                    return new DesktopResult() { DesktopDisplayResult = DesktopDisplayResult.Canceled };
                }

                var messageManager = MessageManager.GetInstance();
                Task<DesktopResult> displayTask = null;
                // A template name that matches neither branch leaves displayTask null, and the
                // task then returns null.
                if (message.TemplateName.Equals(Constants.DesktopTemplateType.Generic.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // This is null when the message Id is default, and that null is passed to the
                    // message manager as is.
                    DesktopMessage desktopMessage = ConvertMessageToDesktopMessage(message);
                    displayTask = messageManager.DisplayMessageAsync(desktopMessage, cancelToken, Constants.WindowType);
                }
                else if (message.TemplateName.Equals(Constants.DesktopTemplateType.SLRecsVariation1.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    SLRecsMessage desktopMessage = ConvertMessageToSLRecsDesktopMessage(message);
                    displayTask = messageManager.DisplaySLRecsMessageAsync(desktopMessage, cancelToken);
                }

                // Blocks this task until the window's display task finishes, so the returned
                // result reflects what the user did.
                displayTask?.Wait();

                //The returned's DesktopResult's DesktopDisplayResult(window displayed, close, remindLater,click link) is in the window click event.
                return displayTask?.Result;
            });
        }

        /// <summary>
        /// Shows an SLRecs window in its one-page or two-page form and blocks until the window is
        /// done. It holds the SLRecs semaphore for that whole time, so a second SLRecs message is
        /// turned away while one is open.
        /// </summary>
        private Task<DesktopResult> SLRecsDesktopMessage(Model.Message message, CancellationToken cancelToken)
        {
            return Task.Factory.StartNew(() =>
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return new DesktopResult() { DesktopDisplayResult = DesktopDisplayResult.Canceled };
                }

                // A failed conversion yields null after a UIDisplayError notification has already
                // been sent to SLRecs; the null message is still passed to the display call below.
                SLRecsMessage desktopMessage = ConvertMessageToSLRecsDesktopMessage(message);
                var messageManager = MessageManager.GetInstance();

                // When another SLRecs window holds the semaphore, the message is rejected at once
                // as Invalid instead of waiting for the slot.
                if (_semaphoreSlimSlRecs.CurrentCount == 0)
                {
                    return new DesktopResult() { DesktopDisplayResult = DesktopDisplayResult.Invalid };
                }
                // Taken before the display task starts and released only once that task has ended,
                // so the window slot stays held while the user interacts with it.
                _semaphoreSlimSlRecs.Wait();
                // The display task is created before ShowMessageWindow runs, so it already exists
                // when the window opens.
                var displayTask = messageManager.DisplaySLRecsMessageAsync(desktopMessage, cancelToken);

                var runner = MessageDisplayViewRunner.GetInstance();
                string windowType = string.Empty;
                // These comparisons are case-sensitive, unlike the routing in DisplayMessageAsync.
                // Variation 1 opens the two-page window and variation 2 the one-page window; any
                // other name passes an empty window type.
                if (message.TemplateName == Constants.DesktopTemplateType.SLRecsVariation1.ToString())
                {
                    windowType = Constants.SLRecsTwoPageWindow;
                }
                else if (message.TemplateName == Constants.DesktopTemplateType.SLRecsVariation2.ToString())
                {
                    windowType = Constants.SLRecsOnePageWindow;
                }
                runner.ShowMessageWindow(windowType);

                try
                {
                    displayTask.Wait();
                }
                finally
                {
                    // Releasing in finally frees the SLRecs slot even when the display task faults
                    // or is canceled. Without it, every later SLRecs message would be rejected as
                    // Invalid.
                    _semaphoreSlimSlRecs.Release();
                }

                // Reading Result after a successful Wait returns at once, because a faulted task
                // would already have thrown from Wait.
                DesktopResult result= displayTask.Result;
                return result;
            });
        }

        /// <summary>
        /// Maps each DesktopDisplayResult to the DisplayResult with the same meaning. A null
        /// desktopResult makes the switch value null, which falls to default and gives Unknown.
        /// </summary>
        private DisplayResult ConvertDesktopResultToDisplayResult(DesktopResult desktopResult)
        {
            DisplayResult displayResult;

            switch (desktopResult?.DesktopDisplayResult)
            {
                case DesktopDisplayResult.Canceled:
                    displayResult = DisplayResult.Canceled;
                    break;
                case DesktopDisplayResult.Displayed:
                    displayResult = DisplayResult.Displayed;
                    break;
                case DesktopDisplayResult.ClickedUxButton:
                    displayResult = DisplayResult.DisplayedAndClicked;
                    break;
                case DesktopDisplayResult.Dismissed:
                    displayResult = DisplayResult.DisplayedAndDismissed;
                    break;
                case DesktopDisplayResult.Error:
                    displayResult = DisplayResult.Error;
                    break;
                case DesktopDisplayResult.Invalid:
                    displayResult = DisplayResult.Invalid;
                    break;
                case DesktopDisplayResult.Unknown:
                    displayResult = DisplayResult.Unknown;
                    break;
                default:
                    displayResult = DisplayResult.Unknown;
                    break;
            }

            return displayResult;
        }

        private DesktopMessage ConvertMessageToDesktopMessage(Model.Message message)
        {
            // A message with the default Id produces no DesktopMessage, and the caller then hands
            // null to the message manager.
            if (message.Id == default)
            {
                return null;
            }

            //load UI message template
            // This is UI data which will be shown by UI. it may have been localized based on the different language.
            var uiTemplateObj = Serializer.Deserialize<DesktopPopupGenericTemplate>(message.TemplateData);
            // The task starts here, but its Result is read in the initializer below, which blocks
            // until the localized display name for the message's association is loaded.
            var appDisplayNameTask = _stringLoader.GetStringAsync(message.Association, "App.DisplayName");

            // Title comes from the app display name, while the message's own Title becomes
            // FriendlyName. The localization list starts empty and is not filled here.
            DesktopMessage desktopMessage = new DesktopMessage
            {
                Id = message.Id,
                Title = appDisplayNameTask.Result,
                Header = uiTemplateObj.Header,
                Subheader = uiTemplateObj.Subheader,
                Description = uiTemplateObj.Description,
                OptionList = new List<Option>(),
                LocalizationList = new List<DesktopMessage.TextResource>(),
                LearnMoreDescription = uiTemplateObj.LearnMoreDescription,
                FriendlyName = message.Title,
                AppId = message.Association,
                SessionId = message.SessionId,
            };
            // Options are copied field by field; a template without an option list gives an empty
            // list, not null.
            if (uiTemplateObj.OptionList != null)
            {
                foreach (var option in uiTemplateObj.OptionList)
                {
                    desktopMessage.OptionList.Add(
                        new Option
                        {
                            Content = option.Content,
                            Protocol = option.Protocol,
                            SiftEventParam = option.SiftEventParam,
                            SiftEventPlugin = option.SiftEventPlugin
                        });
                }
            }

            return desktopMessage;
        }

        private SLRecsMessage ConvertMessageToSLRecsDesktopMessage(Model.Message message)
        {
            if (message.Id == default)
            {
                return null;
            }

            // Stays null if deserialization or mapping throws, so callers may receive null.
            SLRecsMessage desktopMessage = null;
            try
            {
                //load UI message template
                // This is UI data which will be shown by UI. it may have been localized based on the different language.
                var uiTemplateObj = Serializer.Deserialize<DesktopPopupSLRecsTemplate>(message.TemplateData); //if failed then go to catch
                // The null-conditional accesses let a null deserialization result still produce a
                // message with null title and pages and empty option lists.
                desktopMessage = new SLRecsMessage
                {
                    Id = message.Id,
                    Title = uiTemplateObj?.TitleBar,
                    PageOne = uiTemplateObj?.PageOne,
                    PageTwo = uiTemplateObj?.PageTwo,
                    PageOneOptionList = new List<Option>(),
                    PageTwoOptionList = new List<Option>(),
                    FriendlyName = message.Title,
                    AppId = message.Association,
                    SessionId = message.SessionId,
                };

                if (uiTemplateObj?.PageOne?.OptionList != null)
                {
                    foreach (var option in uiTemplateObj.PageOne.OptionList)
                    {
                        desktopMessage.PageOneOptionList.Add(
                            new Option
                            {
                                Content = option.Content,
                                Protocol = option.Protocol,
                                SiftEventParam = option.SiftEventParam,
                                SiftEventPlugin = option.SiftEventPlugin
                            });
                    }
                }

                if (uiTemplateObj?.PageTwo?.OptionList != null)
                {
                    foreach (var option in uiTemplateObj.PageTwo.OptionList)
                    {
                        desktopMessage.PageTwoOptionList.Add(
                            new Option
                            {
                                Content = option.Content,
                                Protocol = option.Protocol,
                                SiftEventParam = option.SiftEventParam,
                                SiftEventPlugin = option.SiftEventPlugin
                            });
                    }
                }
            }
            catch (Exception) //invoke sitelen
            {
                // Any failure while building the message is reported to SLRecs as a UI display
                // error instead of propagating to the caller.
                var slrecResponder = new SLRecsNotificationResponder();
                slrecResponder.ReceiveNotification("UIDisplayError", "uidisplayerror");
            }

            return desktopMessage;
        }

        /// <summary>
        /// Returns true only when the plugin name and the notification Id are both present and the
        /// responder call completes. The notification Id is checked, but only the plugin arguments
        /// are sent.
        /// </summary>
        private async Task<bool> ForwardClickEventToPluginAsync(DesktopResult result, string notificationId)
        {
            bool wasSuccessful = false;

            try
            {
                string messageClickProtocol = result?.EventPlugin;

                //misc partial protocol
                if (!string.IsNullOrWhiteSpace(messageClickProtocol) && !string.IsNullOrWhiteSpace(notificationId))
                {
                    var notificationDetails = new Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging.NotificationInvokedDetailsRequest
                    {
                        Arguments = result.EventParamForPlugin,
                    };
                    await NotificationResponder.GetInstance().HandleNotificationAsync(notificationDetails);

                    wasSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failing plugin never turns the display
                // result into Error.
                LogUtil.Logger.Error("Exception while ForwardClickEventToPluginAsync: error invoking plugin " + result?.EventPlugin + " with param " + result?.EventParamForPlugin + " for notification ID " + notificationId + ". ErrMsg: " + ex.Message);
            }

            return wasSuccessful;
        }
    }
}
