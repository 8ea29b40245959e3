using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Visualization.Popup;
using SLRecs;

namespace GenericMessagingAddin.SLRecs
{
    /// <summary>
    /// Answers the daily, logon, resume and unlock events for SLRecs: it takes the SLRecs message
    /// from the resources, evaluates it, and when it passes queues it to the SLRecs pop-up, which
    /// stays queued until the pop-up ends.
    /// </summary>
    public class SLRecsRequestResponder
    {
        private static readonly Lazy<SLRecsRequestResponder> Instance = new Lazy<SLRecsRequestResponder>(() => new SLRecsRequestResponder());

        private SLRecsRequestResponder()
        {
        }

        public static SLRecsRequestResponder GetInstance()
        {
            return Instance.Value;
        }

        public Task RespondToDailyEventAsync()
        {
            return RespondAsync("daily");
        }

        public Task RespondToUserLoginEventAsync()
        {
            return RespondAsync("logon");
        }

        public Task RespondToPowerChangeEventAsync()
        {
            return RespondAsync("resume");
        }

        public Task RespondToSessionChangeEventAsync()
        {
            return RespondAsync("unlock");
        }

        private async Task RespondAsync(string trigger)
        {
            try
            {
                if (MessagingPluginDetector.NeedGMPHandleScheduleTask())
                {
                    LogUtil.Logger.Info($"SLRecs ({trigger}): the messaging plugin handles it");
                    return;
                }

                Message message = null;
                foreach (var key in new[] { SLRecsSettingsAgent.OnePageKey, SLRecsSettingsAgent.TwoPageKey, SLRecsSettingsAgent.OnePageWithoutVantageKey })
                {
                    message = LoadMessage(key);
                    if (message != null)
                    {
                        break;
                    }
                }
                if (message == null)
                {
                    LogUtil.Logger.Info($"SLRecs ({trigger}): no SLRecs message in resources");
                    return;
                }

                message.SourceType = MessageSourceType.SLRecs;
                var evalResult = await InstanceContainer.GetInstance().Resolve<IMessageEvaluationAgent>().EvaluateMessageAsync(message, false, EvaluteActionType.All);
                LogUtil.Logger.Info($"SLRecs ({trigger}): message {message.Id} evaluated {evalResult}");
                AddinLifetimeManager.HasSLRecsPopupInQueue = evalResult.OverallResult == EvaluationResult.Pass;
                if (AddinLifetimeManager.HasSLRecsPopupInQueue)
                {
                    // The pop-up's buttons release the add-in's hold; any other end releases it here.
                    _ = SLRecsPopupAgent.GetInstance().DisplayMessageAsync(message, CancellationToken.None).ContinueWith(t =>
                    {
                        AddinLifetimeManager.HasSLRecsPopupInQueue = false;
                        if (t.Result != DisplayResult.DisplayedAndClicked)
                        {
                            AddinLifetimeManager.GetInstance().DecrementManual();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SLRecs ({trigger}): {ex.Message}");
            }
        }

        private static Message LoadMessage(string key)
        {
            try
            {
                return Evritra.VantageService.Utilities.SerializeUtil.Serialization<Message>.FromJson(ResourceLoader.GetInstance().GetSLRecsMessage(key));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
