/*
 * Shows SLRecs desktop popups for messages. DisplayMessageAsync checks that the message has
 * template data, then runs the display on a separate task. That task converts the template into an
 * SLRecsMessage, hands it to the message manager, opens a window chosen by template name, and
 * blocks until the manager's task finishes. A positive completion that names an event plugin is
 * forwarded to an SLRecs notification responder as "finish", and the desktop outcome is mapped
 * onto DisplayResult. The agent is a lazily created singleton with no per-instance state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.VantageService.Utilities;
using SLRecs;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Shared.Utilities.Services;

namespace GenericMessagingAddin.Visualization.Popup
{
    /// <summary>
    ///     Agent for visualizing desktop popups
    /// </summary>
    public class SLRecsPopupAgent : INotificationDisplayAgent
    {
        private SLRecsPopupAgent()
        {
        }

        /// <summary>
        ///     Get singleton with lazy initialization
        /// </summary>
        public static SLRecsPopupAgent GetInstance()
        {
            return Instance.Value;
        }


        #region Instance creation

        private static readonly Lazy<SLRecsPopupAgent> Instance =
            new Lazy<SLRecsPopupAgent>(() => new SLRecsPopupAgent());

        #endregion

        #region Public Methods

        /// <summary>
        ///     Call agent to display the message
        /// </summary>
        /// <param name="message">Message object</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns></returns>
        public async Task<DisplayResult> DisplayMessageAsync(Message message, CancellationToken cancelToken)
        {
            // Stays Unknown unless a later step sets it.
            var result = DisplayResult.Unknown;

            try
            {
                // A null message and blank template data both return Invalid without showing
                // anything.
                if (string.IsNullOrWhiteSpace(message?.TemplateData))
                {
                    LogUtil.Logger.Error($"Message {message?.Id} has invalid desktop template data");
                    return DisplayResult.Invalid;
                }

                var desktopResult = await SLRecsDesktopMessage(message, cancelToken);

                //  Bridge call to addin blade
                if (desktopResult != null && desktopResult.DesktopDisplayResult == DesktopDisplayResult.PositiveCompletion)
                {
                    if (!string.IsNullOrWhiteSpace(desktopResult?.EventPlugin))
                    {
                        var responder = new SLRecsNotificationResponder();
                        // Only the event parameter is passed on; the plugin name is checked only
                        // for being non-blank.
                        responder.ReceiveNotification("finish", desktopResult?.EventParamForPlugin);
                    }                  
                }

                result = ConvertDesktopResultToDisplayResult(desktopResult);
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error(
                    $"SLRecsPopupAgent: Exception displaying SLRecs notification {message?.Id}. ErrMsg:{exc.Message}");
                // Any failure, including one raised by the display task, becomes Error.
                result = DisplayResult.Error;
            }
            finally
            {
                // This also runs on the early Invalid return, when result still holds Unknown.
                LogUtil.Logger.Info(
                    $"SLRecsPopupAgent: SLRecs Message {message?.Id} completed with result {result}");
            }

            return result;
        }
                
        #endregion


        #region Private Methods
        
        private Task<DesktopResult> SLRecsDesktopMessage(Message message, CancellationToken cancelToken)
        {
            // The body blocks in task.Wait, so it runs as its own task; the cancellation token is
            // checked here only before display starts.
            return Task.Factory.StartNew(() =>
            {
                if (cancelToken.IsCancellationRequested)
                    return new DesktopResult {DesktopDisplayResult = DesktopDisplayResult.Cancellation};
                // This is null for an empty Id, or when the template cannot be deserialized, and
                // it is passed to the manager either way.
                var slRecsMessage = ConvertMessageToSLRecsDesktopMessage(message);
                // The manager's display task starts before the window is opened and is waited on
                // afterwards.
                var task = MessageManager.GetInstance().DisplaySLRecsMessageAsync(slRecsMessage, cancelToken);
                var runner = MessageDisplayViewRunner.GetInstance();
                string template = string.Empty;
                // Any other template name leaves template empty, and ShowMessageWindow is still
                // called with it.
                if (message.TemplateName == "SLRecsVariation1")
                {
                    template = Constants.SLRecsTwoPageWindow;
                }
                else if (message.TemplateName == "SLRecsVariation2")
                {
                    template = Constants.SLRecsOnePageWindow;
                }
                runner.ShowMessageWindow(template);

                // Wait rethrows a fault or cancellation of the manager's task, which faults the
                // outer task and reaches the catch in DisplayMessageAsync.
                task.Wait();

                return task.Result;
            });
        }

        private DisplayResult ConvertDesktopResultToDisplayResult(DesktopResult desktopResult)
        {
            var result = DisplayResult.Unknown;

            // A null desktopResult switches on null, which falls to default and gives Unknown.
            switch (desktopResult?.DesktopDisplayResult)
            {
                case DesktopDisplayResult.Cancellation:
                    result = DisplayResult.Canceled;
                    break;

                case DesktopDisplayResult.DisplayCompletion:
                    result = DisplayResult.Displayed;
                    break;

                case DesktopDisplayResult.PositiveCompletion:
                    result = DisplayResult.DisplayedAndClicked;
                    break;
                case DesktopDisplayResult.NegativeCompletion:
                    result = DisplayResult.DisplayedAndDismissed;
                    break;

                case DesktopDisplayResult.Error:
                    result = DisplayResult.Error;
                    break;

                case DesktopDisplayResult.Invalid:
                    result = DisplayResult.Invalid;
                    break;

                case DesktopDisplayResult.Unknown:
                    result = DisplayResult.Unknown;
                    break;

                default:
                    result = DisplayResult.Unknown;
                    break;
            }

            return result;
        }

        private SLRecsMessage ConvertMessageToSLRecsDesktopMessage(Message message) 
        { 
             if (message.Id == Guid.Empty) 
                return null;
            SLRecsMessage decoded = null;
            try 
            { 
                // If the template deserializes to null, Title and pages stay null but both option
                // lists are still created empty.
                var desktopTemplate = Serializer.Deserialize<DesktopPopupSLRecsTemplate>(message.TemplateData);
                decoded = new SLRecsMessage
                { 
                    Id = message.Id, 
                    Title = desktopTemplate?.TitleBar,
                    PageOne = desktopTemplate?.PageOne, 
                    PageTwo = desktopTemplate?.PageTwo,
                    PageOneOptionList = new System.Collections.Generic.List
                        <Shared.CoreTypes.Contracts.Messaging.Delivery.Option>(), 
                    PageTwoOptionList = new System.Collections.Generic.List
                        <Shared.CoreTypes.Contracts.Messaging.Delivery.Option>(),
                    FriendlyName = message.Title,
                    AppId = message.Association
                }; 
                // Options are copied field by field into the delivery Option type used by
                // SLRecsMessage.
                if (desktopTemplate?.PageOne?.OptionList != null) 
                {
                    foreach (var currentOption in desktopTemplate.PageOne.OptionList) { 
                        decoded.PageOneOptionList.Add(
                            new Shared.CoreTypes.Contracts.Messaging.Delivery.Option() {
                                Content = currentOption.Content,
                                Protocol = currentOption.Protocol,
                                SiftEventParam = currentOption.SiftEventParam, 
                                SiftEventPlugin = currentOption.SiftEventPlugin 
                            }); 
                    } 
                } 
                
                if (desktopTemplate?.PageTwo?.OptionList != null) 
                {
                    foreach (var currentOption in desktopTemplate.PageTwo.OptionList)
                    { 
                        decoded.PageTwoOptionList.Add(
                            new Shared.CoreTypes.Contracts.Messaging.Delivery.Option() {
                                Content = currentOption.Content,
                                Protocol = currentOption.Protocol,
                                SiftEventParam = currentOption.SiftEventParam, 
                                SiftEventPlugin = currentOption.SiftEventPlugin 
                            }); 
                    } 
                } 
            } 
            catch(Exception exc) 
            {
                // On any failure, SLRecs is told of a UI display error; decoded is null if
                // deserialization threw, or partly filled if a later option copy threw.
                LogUtil.Logger.Error("Exception occured in ConvetMessageToSLRecsDesktopMessage. ErrMsg:" + exc.Message);
                var responder = new SLRecsNotificationResponder(); 
                responder.ReceiveNotification("UIDisplayError", "uidisplayerror"); 
                LogUtil.Logger.Info("Sent UI display error to SLRecs API");
            }

            return decoded; 
        }

        #endregion
    }
}
