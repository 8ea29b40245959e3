/*
 * Backs an option in a message flow with two commands. SLRecsContinueClickCommand writes "PageTwo"
 * to the registry as the page to load and raises ClickHandle. It then launches a whitelisted
 * protocol or sends a continue notification to the responder, and logs a click telemetry event;
 * its errors are logged and swallowed. SLRecOptionClickCommand takes a checkbox state and reports
 * a result through the manager, adding an accepted or declined choice to plugin parameters. It
 * then clears the page to load, and even when it throws, it releases one add-in lifetime count and
 * runs the close callback.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;
using GenericMessagingAddin.Shared.SLRecs;
using GenericMessagingAddin.Shared.Telemetry;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.Messaging.Desktop.Ui.Utilities;
using Evritra.Messaging.Desktop.Ui.Utilities.Mvvm;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Messaging.Desktop.Ui.ViewModel.Messaging
{
    /// <summary>
    /// Unlike OptionViewModel it does not derive from ObservableObject, so it raises no property
    /// change notifications; every value is set once in the constructor.
    /// </summary>
    public class SLRecsOptionViewModel
    {
        private readonly IMessageManager _messageManager;
        private readonly Action _closeAction;
        private RelayCommand<bool> _sLRecOptionClickCommand;
        private SLRecsRegistry _slRecsRegistry;
        private RelayCommand _slrecsContinueClickCommand;

        public SLRecsOptionViewModel(Guid id, Option option, IMessageManager messageManager, string appId, string messageFriendlyName, string messageSessionId, Action closeAction)
        {
            Content = option.Content;
            Protocol = option.Protocol;
            SiftEventParam = option.SiftEventParam;
            SiftEventPlugin = option.SiftEventPlugin;
            MessageId = id;
            _messageManager = messageManager;
            AppId = appId;
            MassageName = messageFriendlyName;
            MassageSessionId = messageSessionId;
            _closeAction = closeAction;
            // Registry singleton captured once; both command handlers write the page to load
            // through it.
            _slRecsRegistry = SLRecsRegistry.GetInstance();
        }

        public SLRecsOptionViewModel(Guid id, Option option, IMessageManager messageManager, string appId, string messageFriendlyName, string messageSessionId) : this(id, option, messageManager, appId, messageFriendlyName, messageSessionId, null)
        { }

        public delegate void ClickHandler(SLRecsOptionViewModel sLRecsOptionViewModel, EventArgs e);

        /// <summary>
        /// Raised from SetPageName with null event arguments, after the page name is written and
        /// before any protocol launch.
        /// </summary>
        public event ClickHandler ClickHandle;

        public string Content { get; private set; }

        public string Protocol { get; private set; }

        public string SiftEventParam { get; private set; }

        public string SiftEventPlugin { get; private set; }

        public Guid MessageId { get; private set; }

        public string AppId { get; private set; }

        public string MassageName { get; private set; }

        public string MassageSessionId { get; private set; }

        public RelayCommand<bool> SLRecOptionClickCommand
        {
            get
            {
                // Created on first read and cached; the bool argument supplied to the command is
                // passed straight to SetSLRecsValue.
                return _sLRecOptionClickCommand
                    ?? (_sLRecOptionClickCommand = new RelayCommand<bool>(
                    SetSLRecsValue));
            }
        }

        public RelayCommand SLRecsContinueClickCommand
        {
            get
            {
                return _slrecsContinueClickCommand
                    ?? (_slrecsContinueClickCommand = new RelayCommand(
                    SetPageName));
            }
        }

        private void SetPageName()
        {
            try
            {
                // The returned value is only logged, not checked; if this call throws, ClickHandle
                // is not raised.
                var registerResult = _slRecsRegistry.SetPageToLoad("PageTwo");
                ClickHandle?.Invoke(this, null);
                LogUtil.Logger.Info($"Page Name is set  to PageTwo : {registerResult}");

                if (!string.IsNullOrWhiteSpace(Protocol))
                {
                    if (ProtocolValidator.IsValidProtocol(Protocol))
                    {
                        Process.Start(Protocol);
                    }
                    else
                    {
                        LogUtil.Logger.Error($"Failed to launch protocol since {Protocol} is not valid.");
                    }
                    _messageManager.SetResult(MessageId, new DesktopResult
                    {
                        DesktopDisplayResult = DesktopDisplayResult.RequiredResult
                    });
                }
                else if (!string.IsNullOrWhiteSpace(SiftEventPlugin))
                {
                    // The parameter is lowercased, so "Choice=Continue" also matches. On this path
                    // only the responder is notified, and no result is set on the manager. A null
                    // parameter throws here and lands in the catch below, which skips the
                    // telemetry.
                    if (SiftEventParam.ToLowerInvariant().Contains("choice=continue"))
                    {
                        var slRecsNotificationResponder = new SLRecs.SLRecsNotificationResponder();
                        slRecsNotificationResponder.ReceiveNotification("continue", "Continue");
                    }

                }

                // Telemetry label: the buttonclicked query value when present, otherwise Content.
                // For example, "choice=continue&ButtonClicked=Next" gives "Next", while
                // "choice=continue" alone falls back to Content.
                var buttonClickedArg = (SiftEventParam == null ? null : GetButtonClickParam(SiftEventParam)) ?? Content;
                var popupClickTelemetry = EventFactory.CreateCriticalPopupClickedEvent(AppId, Convert.ToString(MessageId), MassageName, MassageSessionId, buttonClickedArg);
                EventLogger.GetInstance().Log(popupClickTelemetry);

            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and the steps after the failing one are
                // skipped.
                LogUtil.Logger.Error($"Failed to set registry value and send response to Companion App plugin. ErrMsg:{ex.Message}");
            }
            finally
            {
                LogUtil.Logger.Info($"OptionViewModel : User responded by clicking Continue button");
            }

        }
        private string GetButtonClickParam(string arguments)
        {
            // Splits the string into URL-decoded name/value pairs, so escaped keys and values are
            // compared and returned unescaped.
            NameValueCollection queryParameters = HttpUtility.ParseQueryString(arguments);

            if (queryParameters.Count <= 0)
            {
                return null;
            }

            foreach (string key in queryParameters)
            {
                // Keys are matched case-insensitively by lowercasing, and the first matching key
                // wins.
                if (key.ToLowerInvariant() == "buttonclicked")
                {
                    return queryParameters[key];
                }
            }
            return null;
        }

        private void SetSLRecsValue(bool isSLRecsChecked)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Protocol))
                {
                    if (ProtocolValidator.IsValidProtocol(Protocol))
                    {
                        Process.Start(Protocol);
                    }
                    else
                    {
                        LogUtil.Logger.Error($"Failed to launch protocol since {Protocol} is not valid.");
                    }
                    _messageManager.SetResult(MessageId, new DesktopResult
                    {
                        DesktopDisplayResult = DesktopDisplayResult.RequiredResult
                    });
                }
                else if (!string.IsNullOrWhiteSpace(SiftEventPlugin))
                {
                    var choice = string.Empty;

                    // Only a parameter containing choice=finish (any case) gets a choice: true
                    // yields OfferAccepted and false OfferDeclined. Otherwise the choice stays
                    // empty and the parameter still ends in "&UIResult=". For example,
                    // "choice=finish" with the box checked becomes
                    // "choice=finish&UIResult=OfferAccepted".
                    if (SiftEventParam.ToLowerInvariant().Contains("choice=finish"))
                        choice = 	isSLRecsChecked ? UIResult.OfferAccepted.ToString() : UIResult.OfferDeclined.ToString();

                    var eventParam = SiftEventParam + "&UIResult=" + choice;
                    
                    // Goes through SLRecsSetResult, whereas the protocol branch above uses
                    // SetResult.
                    _messageManager.SLRecsSetResult(MessageId, new DesktopResult
                    {
                        DesktopDisplayResult = DesktopDisplayResult.RequiredResult,
                        EventPlugin = SiftEventPlugin,
                        EventParamForPlugin = eventParam
                    });
                }

                // Clears the stored page after either branch; this is skipped when an earlier step
                // throws.
                _slRecsRegistry.SetPageToLoad(string.Empty);

            }
            catch (System.Threading.ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs once per invocation even when the try block throws, so one lifetime count
                // is released and the close callback runs on every click.
                AddinLifetimeManager.GetInstance().DecrementManual();
                LogUtil.Logger.Info("OptionViewModel : User responded so successfully decremented AddinLifetimeManager's semaphore");
                _closeAction?.Invoke();
            }
        }
    }
}
