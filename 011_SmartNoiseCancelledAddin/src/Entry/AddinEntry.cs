/*
 * Exposes the addin to its host and forwards every host callback. Requests go to
 * RequestDispatcher, while custom events and session changes go to EventDispatcher. Deployment
 * events go to EventDispatcher first and then get local handling. On uninstall the
 * noise-cancelling agent is reset and the earphone agent is uninstalled. On a down-level install
 * the earphone agent sets up its registry entries.
 */
using System;
using System.ComponentModel.Composition;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using EventHub = Evritra.VantageService.Utilities.EventHub;
using SmartNoiseCancelledAddin.Entry.Dispatcher;
using SmartNoiseCancelledAddin.ContractHandlers;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SmartNoiseCancelledAddin.Entry
{
    /// <summary>
    /// Export(typeof(IAddin)) is what lets MEF composition find this class as an IAddin; without it
    /// the host would not discover the addin.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {     
        /// <summary>
        /// SmartNoiseCancelledAddin名称
        /// </summary>
        public override string Name
        {
            get
            {
                return "SmartNoiseCancelledAddin";
            }
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// Appx部署（安装/卸载）事件
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
            // EventDispatcher.OnAppxDeploymentEvent also calls EarphoneTwsAgent.Instance.Uninstall
            // for Uninstalling, so on that trigger Uninstall runs twice: once there and once here,
            // after the agent reset.
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstalling)
            {
                SmartNoiseCancelledAgent.GetInstance().Reset();
                EarphoneTwsAgent.Instance.Uninstall();
            }
            else if (eventArgs.Trigger == AppxDeploymentTrigger.Downlevel_Installed)
            {
                EarphoneTwsAgent.Instance.InitSmartShareRegistry();
            }
        }

        public override void OnCustomEvents(EventHub.EventArgs.Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        /// <summary>
        /// 会话改变事件
        /// </summary>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if(eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                LogUtil.Logger.Info("SessionUnlock,nothing to do!");
            }
            LogUtil.Logger.Info("Exit OnSessionChange");
            // The unlock branch only logs. Every trigger, unlock included, still reaches
            // EventDispatcher.OnSessionChange, whose body is empty.
            EventDispatcher.OnSessionChange(eventArgs);
        }

        /// <summary>
        /// Vantage 退出时会调用这个方法。
        /// </summary>
        public override void OnExiting()
        {

        }
    }
}
