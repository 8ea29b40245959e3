/*
 * Routes host events by name to the two agents. Custom events are matched on their exact Name
 * string. Most go to EarphoneTwsAgent, and the four audio device events go to
 * SmartNoiseCancelledAgent. A name that matches no case is logged and dropped. Deployment events
 * act only on Uninstalling, and session changes are accepted but start no work.
 */
using EventHub = Evritra.VantageService.Utilities.EventHub;
using System;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using SmartNoiseCancelledAddin.ContractHandlers;

namespace SmartNoiseCancelledAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        /// <summary>
        /// 接收Custom事件
        /// </summary>
        public static void OnCustomEvents(EventHub.EventArgs.Event @event)
        {
            // Every custom event is logged with its arguments before the switch, so names that
            // match no case still leave a log line.
            LogUtil.Logger.Info("Receive CustomEvent, Name: " + @event.Name + ", EventArgs: " + @event.EventArgs);

            // Matching is case-sensitive string equality; a name with different casing falls
            // through every case and is ignored.
            switch (@event.Name)
            {
                case "BleAdvertisementEvent":
                    EarphoneTwsAgent.Instance.BleAdvertisementEventHandle(@event);
                    break;
                case "BtDeviceConnectedEvent":
                    EarphoneTwsAgent.Instance.BtDeviceConnectedEventHandle(@event);
                    break;
                case "BtDeviceDisConnectedEvent":
                    EarphoneTwsAgent.Instance.BtDeviceDisconnectedEventHandle(@event);
                    break;
                case "CharacteristicValueChangeEvent":
                    EarphoneTwsAgent.Instance.CharacteristicValueChangeEventHandle(@event);
                    break;
                case "SmartNoiseCancelledAddin_MessagingNotification":
                    EarphoneTwsAgent.Instance.MessagingNotificationEventHandle(@event);
                    break;
                // The four audio device cases fall through to one handler, so default-device
                // changes, additions, removals and state changes all reach AudioChangedEventHandle
                // the same way.
                case "AudioDefaultDeviceChangedEvent":
                case "AudioDeviceAddedEvent":
                case "AudioDeviceRemovedEvent":
                case "AudioDeviceStateChangedEvent":
                    SmartNoiseCancelledAgent.GetInstance().AudioChangedEventHandle(@event);
                    break;
                case "MsgDisplayResult_Notification":
                    EarphoneTwsAgent.Instance.MsgDisplayResultNotificationEventHandle(@event);
                    break;
                case "BtDeviceRemovedEvent":
                    EarphoneTwsAgent.Instance.BtDeviceRemovedEventHandle(@event);
                    break;
            }
        }

        /// <summary>
        /// 接收AppxDeployment事件
        /// </summary>
        public static void OnAppxDeploymentEvent(EventHub.EventArgs.AppxDeploymentEventArgs eventArgs)
        {
            // Only Uninstalling is handled here. AddinEntry calls this method first and then runs
            // its own steps for each trigger.
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstalling)
            {
                LogUtil.Logger.Info("Receive OnAppxDeploymentEvent: Uninstall");

                EarphoneTwsAgent.Instance.Uninstall();
            }
        }

        /// <summary>
        /// Empty body: session changes arrive here from AddinEntry but cause no work.
        /// </summary>
        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {

        }

    }
}
