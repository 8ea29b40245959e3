/*
 * Backs one clickable option of a displayed message. The constructor copies the option's fields,
 * and OptionClickCommand either launches the option's protocol string after checking it against
 * the whitelist or attaches its plugin event and parameter to the message result. A click that
 * takes either branch sets a required result for the message id. Every executed click, even one
 * that throws, then releases one count on the add-in lifetime manager and runs the optional close
 * callback.
 */
using System;
using System.Diagnostics;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;
using GenericMessagingAddin.Shared.Telemetry;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.Messaging.Desktop.Ui.Utilities;
using Evritra.Messaging.Desktop.Ui.Utilities.Mvvm;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Messaging.Desktop.Ui.ViewModel.Messaging
{
    public class OptionViewModel : ObservableObject
    {
        private readonly IMessageManager _messageManager;
        private readonly Action _closeAction;
        private RelayCommand _optionClickCommand;

        /// <summary>
        /// closeAction may be null; it is only called through a null-conditional invoke after a
        /// click.
        /// </summary>
        public OptionViewModel(Guid id, Option option, IMessageManager messageManager, string appId, string messageFriendlyName, Action closeAction)
        {
            this.Content = option.Content;
            this.Protocol = option.Protocol;
            this.SiftEventParam = option.SiftEventParam;
            this.SiftEventPlugin = option.SiftEventPlugin;
            this.MessageId = id;
            this._messageManager = messageManager;
            this.AppId = appId;
            this.MassageName = messageFriendlyName;
            this._closeAction = closeAction;
        }

        public OptionViewModel(Guid id, Option option, IMessageManager messageManager, string appId, string messageFriendlyName) : this(id, option, messageManager, appId, messageFriendlyName, null)
        { }

        public string Content { get; private set; }
        public string Protocol { get; private set; }
        public string SiftEventParam { get; private set; }
        public string SiftEventPlugin { get; private set; }
        public Guid MessageId { get; private set; }
        public string AppId { get; private set; }
        public string MassageName { get; private set; }

        public RelayCommand OptionClickCommand
        {
            get
            {
                // Built on first read and cached, so every binding shares one command instance.
                return _optionClickCommand
                    ?? (_optionClickCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(Protocol))
                            {
                                // An invalid protocol is logged and not launched, but the result
                                // below is still set, so the message is still answered.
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
                                // Reached only when Protocol is blank; the plugin name and its
                                // parameter are carried on the result instead of launching
                                // anything.
                                _messageManager.SetResult(MessageId, new DesktopResult
                                {
                                    DesktopDisplayResult = DesktopDisplayResult.RequiredResult,
                                    EventPlugin = SiftEventPlugin,
                                    EventParamForPlugin = SiftEventParam
                                });
                            }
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
                            // Runs once per executed click whatever happens in the try block,
                            // including when it throws.
                            AddinLifetimeManager.GetInstance().DecrementManual();
                            LogUtil.Logger.Info("OptionViewModel : User responded so successfully decremented AddinLifetimeManager's semaphore");
                            _closeAction?.Invoke();
                        }
                        
                    },
                    () =>
                    {
                        // The command counts as executable only when a protocol or a plugin is
                        // present; an option with both blank stays disabled.
                        if(!string.IsNullOrWhiteSpace(Protocol) || !string.IsNullOrWhiteSpace(SiftEventPlugin))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    ));
            }
        }
    }
}
