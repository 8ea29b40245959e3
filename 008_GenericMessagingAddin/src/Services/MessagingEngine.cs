using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Cloud;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Resources;
using GenericMessagingAddin.Services.Repositories.Schedule;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Services.Transform;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Visualization.Popup;
using GenericMessagingAddin.Visualization.WindowsNotifications;

namespace GenericMessagingAddin.Services
{
    /// <summary>
    /// Gets the CMS configuration and message digests from the server into the local repository,
    /// finds the messages that are asked for, evaluates them and shows them as toasts; messages that
    /// need no request are scheduled in the promotional table and shown when their time comes.
    /// </summary>
    public class MessagingEngine
    {
        /// <summary>Value under the add-in's registry key that points the CMS downloads at another server.</summary>
        public const string ServerUrlValueName = "CmsServerUrl";

        private static readonly Lazy<MessagingEngine> Instance = new Lazy<MessagingEngine>(() => new MessagingEngine());

        private static readonly TimeSpan RefreshInterval = TimeSpan.FromDays(1);

        private readonly SemaphoreSlim _initializeSemaphore = new SemaphoreSlim(1);
        private readonly SemaphoreSlim _promotionalSemaphore = new SemaphoreSlim(1);
        private DateTime _lastInitialized = DateTime.MinValue;

        private MessagingEngine()
        {
        }

        public static MessagingEngine GetInstance()
        {
            return Instance.Value;
        }

        private static InstanceContainer Container => InstanceContainer.GetInstance();

        /// <summary>
        /// Downloads config.xml and the digests it names; without force this is done at most once a day.
        /// </summary>
        public async Task InitializeAsync(bool force)
        {
            await _initializeSemaphore.WaitAsync();
            try
            {
                if (!force && DateTime.Now - _lastInitialized < RefreshInterval)
                {
                    return;
                }

                string configUrl = GetServerUrl(Constants.CONFIGDOWNLOADURL);
                var tempConfig = new FileInfo(Path.Combine(LocalMessageRespository.GetPathToTempConfigFile(), Constants.CONFIGTEMPFILENAME));
                if (!await DownloadAsync(configUrl, tempConfig) &&
                    !await DownloadAsync(GetServerUrl(Constants.CONFIGDOWNLOADURLSlave), tempConfig))
                {
                    LogUtil.Logger.Warn("MessagingEngine: configuration not downloaded; the local copy stays");
                }
                else
                {
                    Directory.CreateDirectory(LocalMessageRespository.GetPathToMessageFiles());
                    tempConfig.CopyTo(ConfigAgent.GetConfigFilePath(), true);
                }

                var config = await Container.Resolve<IConfigAgent>().GetConfigurationAsync();
                var systemInfo = Container.Resolve<IMachineInformationAgent>().GetSystemInformation();
                var repository = Container.Resolve<IMessageRespository>();
                foreach (var digest in config?.CloudConfiguration?.CmsDigests ?? new List<CloudConfiguration.CmsDigestItem>())
                {
                    if (string.IsNullOrWhiteSpace(digest?.Name))
                    {
                        continue;
                    }
                    string query = digest.Name + "?lang=" + systemInfo?.Locale + "&geo=" + systemInfo?.CountryCode + "&getall=true";
                    string hashedName = EvritraAppsApi.Utilities.SHA256Wrapper.GetSha256Hash(query) + ".json";
                    var tempDigest = new FileInfo(Path.Combine(LocalMessageRespository.GetPathToTempDigestFiles(), hashedName));
                    if (await DownloadAsync(GetServerUrl(Constants.MESSAGEDOWNLOADURL) + query, tempDigest))
                    {
                        repository.AddDigestFileAsync(tempDigest);
                    }
                }
                _lastInitialized = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"MessagingEngine: InitializeAsync failed. {ex.Message}");
            }
            finally
            {
                _initializeSemaphore.Release();
            }
        }

        public Task<Message> CollectMessageFromCmsAsync(MessageQueueRequest request)
        {
            return CollectMessageFromCmsAsync(request?.Id);
        }

        public Task<Message> CollectMessageFromCmsAsync(TriggerMessageQueueRequest request)
        {
            return CollectMessageFromCmsAsync(request?.Id);
        }

        /// <summary>
        /// Looks for the message in the local digests, then after a refresh, then in the campaign digests.
        /// </summary>
        private async Task<Message> CollectMessageFromCmsAsync(string id)
        {
            if (!Guid.TryParse(id, out Guid messageId))
            {
                return null;
            }

            var repository = Container.Resolve<IMessageRespository>();
            var message = await repository.GetMessageAsync(messageId);
            if (message == null)
            {
                await InitializeAsync(false);
                message = await repository.GetMessageAsync(messageId);
            }
            if (message == null)
            {
                message = await Container.Resolve<ICampaignDigestManager>().GetMessageAsync(messageId);
            }
            if (message != null)
            {
                message.SourceType = MessageSourceType.CMS;
            }
            return message;
        }

        /// <summary>
        /// Queue-Message: find, evaluate, resolve the request's substitutions, show, and report.
        /// </summary>
        public async Task<MessageRequestResult> CollectAndDisplayMessageAsync(MessageQueueRequest request, CancellationToken cancellationToken)
        {
            var transactionAgent = Container.Resolve<IMessageTransactionAgent>();
            var message = await CollectMessageFromCmsAsync(request);
            if (message == null)
            {
                return Fail("Can not find the message " + request?.Id);
            }
            transactionAgent.RecordTransaction(message.Id, TransactionType.Requested, null);

            if (QuietModeAwareMessageManager.GetInstance().ShouldMessageBeSuppressed(message))
            {
                return Fail("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message: " + message.Id);
            }

            var evalResult = await Container.Resolve<IMessageEvaluationAgent>().EvaluateMessageAsync(message, true, EvaluteActionType.All);
            if (evalResult.OverallResult != EvaluationResult.Pass)
            {
                LogUtil.Logger.Info($"MessagingEngine: Message {message.Id} failed evaluation. {evalResult}");
                return Fail("Evaluate result: " + evalResult);
            }

            var systemInfo = Container.Resolve<IMachineInformationAgent>().GetSystemInformation();
            var substitutions = (request.Resources ?? new Substitution[0])
                .Where(r => r != null && !string.IsNullOrEmpty(r.Key))
                .Select(r => new ResourceItem(message.Id, ResourceType.Substitution, r.Key, r.Value));
            if (!MessageResourceModifier.ResolveResource(substitutions, message, systemInfo))
            {
                LogUtil.Logger.Warn($"Can not find the resource for Message {message.Id}.");
            }

            var result = await DisplayAsync(message, cancellationToken);
            return new MessageRequestResult
            {
                Result = IsDisplayed(result) ? Result.Success : Result.Fail,
                Description = result.ToString()
            };
        }

        /// <summary>
        /// Puts every message that needs no request and passes evaluation into the promotional
        /// schedule, then shows what is due.
        /// </summary>
        public async Task CollectAndDisplayNoRequestedMessagesAsync()
        {
            await InitializeAsync(false);
            var scheduleAgent = Container.Resolve<INoRequestedMessageScheduleAgent>();
            var evaluationAgent = Container.Resolve<IMessageEvaluationAgent>();
            var messages = await Container.Resolve<IMessageRespository>().GetAllMessagesAsync();
            foreach (var message in messages ?? Enumerable.Empty<Message>())
            {
                if (bool.TryParse(message.RequestRequired, out bool requestRequired) && requestRequired)
                {
                    continue;
                }
                if (scheduleAgent.GetSchedule(message.Id).Any())
                {
                    continue;
                }
                var evalResult = await evaluationAgent.EvaluateMessageAsync(message, false, EvaluteActionType.All);
                if (evalResult.OverallResult == EvaluationResult.Pass)
                {
                    scheduleAgent.AddToSchedule(message.Id, DateTime.Now, Guid.NewGuid().ToString());
                }
                else
                {
                    LogUtil.Logger.Info($"MessagingEngine: no-requested message {message.Id} not scheduled. {evalResult}");
                }
            }
            await HandleMessageInPromotionalScheduleTable();
        }

        public Task HandleMessageInPromotionalScheduleTable()
        {
            return HandlePromotionalScheduleAsync(true);
        }

        /// <summary>
        /// Same as HandleMessageInPromotionalScheduleTable, but reads each due message on its own
        /// instead of holding all digests' messages at once.
        /// </summary>
        public Task HandleMessageInPromotionalScheduleTableEx()
        {
            return HandlePromotionalScheduleAsync(false);
        }

        private async Task HandlePromotionalScheduleAsync(bool loadAll)
        {
            await _promotionalSemaphore.WaitAsync();
            try
            {
                var scheduleAgent = Container.Resolve<INoRequestedMessageScheduleAgent>();
                var repository = Container.Resolve<IMessageRespository>();
                var due = (scheduleAgent.GetAllScheduled() ?? Enumerable.Empty<PromotionalMessageScheduledItem>())
                    .Where(s => s.Scheduled <= DateTime.Now).OrderBy(s => s.Scheduled).ToList();
                if (!due.Any())
                {
                    return;
                }

                var all = loadAll ? (await repository.GetAllMessagesAsync())?.ToList() : null;
                foreach (var item in due)
                {
                    var message = loadAll ? all?.FirstOrDefault(m => m.Id == item.MessageId) : await repository.GetMessageAsync(item.MessageId);
                    scheduleAgent.RemoveFromSchedule(item.Key);
                    if (message == null)
                    {
                        continue;
                    }
                    if (QuietModeAwareMessageManager.GetInstance().ShouldMessageBeSuppressed(message))
                    {
                        continue;
                    }
                    var evalResult = await Container.Resolve<IMessageEvaluationAgent>().EvaluateMessageAsync(message, false, EvaluteActionType.All);
                    if (evalResult.OverallResult != EvaluationResult.Pass)
                    {
                        LogUtil.Logger.Info($"MessagingEngine: scheduled message {message.Id} failed evaluation. {evalResult}");
                        continue;
                    }
                    message.SessionId = item.SessionId;
                    await DisplayAsync(message, CancellationToken.None, false);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"MessagingEngine: promotional schedule failed. {ex.Message}");
            }
            finally
            {
                _promotionalSemaphore.Release();
            }
        }

        /// <summary>
        /// Keeps the latest association, title, category and start date of each shown message.
        /// </summary>
        public void UpdateMessageInfoTable(List<Message> messages)
        {
            try
            {
                var informationRepository = new MessageInformationRepository();
                foreach (var message in messages ?? new List<Message>())
                {
                    if (message == null || message.Id == Guid.Empty)
                    {
                        continue;
                    }
                    informationRepository.AddToInformation(new MessageInformationItem(message.Id, message.Association, message.Title,
                        string.Empty, message.Category, message.DisplayStartDate, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"MessagingEngine: UpdateMessageInfoTable failed. {ex.Message}");
            }
        }

        private async Task<DisplayResult> DisplayAsync(Message message, CancellationToken cancellationToken, bool newSession = true)
        {
            if (newSession || string.IsNullOrEmpty(message.SessionId))
            {
                message.SessionId = Guid.NewGuid().ToString();
            }
            UpdateMessageInfoTable(new List<Message> { message });
            QueueAgent.GetInstance().Enqueue(message);
            try
            {
                ToastTemplateDataHelper.EnhanceTemplateArguments(message);
                // Desktop and SLRecs messages are shown as desktop pop-ups, the others as toasts.
                var agent = message.MessageType == "DesktopMessage" || message.MessageType == "SLRecsMessage"
                    ? DesktopPopupAgent.GetInstance() : (INotificationDisplayAgent)WindowsNotificationAgent.GetInstance();
                var result = await agent.DisplayMessageAsync(message, cancellationToken);
                if (IsDisplayed(result))
                {
                    Container.Resolve<IMessageTransactionAgent>().RecordTransaction(message.Id, TransactionType.Displayed, message.SessionId);
                }
                LogUtil.Logger.Info($"MessagingEngine: Message {message.Id} display result {result}");
                return result;
            }
            finally
            {
                QueueAgent.GetInstance().Remove(message.Id);
            }
        }

        private static bool IsDisplayed(DisplayResult result)
        {
            return result == DisplayResult.Displayed || result == DisplayResult.DisplayedAndClicked || result == DisplayResult.DisplayedAndDismissed;
        }

        private static MessageRequestResult Fail(string description)
        {
            LogUtil.Logger.Info("MessagingEngine: " + description);
            return new MessageRequestResult { Result = Result.Fail, Description = description };
        }

        private static string GetServerUrl(string url)
        {
            string server = Registry.GetValue(Constants.MessagingRegistryKey, ServerUrlValueName, null) as string;
            if (string.IsNullOrWhiteSpace(server))
            {
                return url;
            }
            var original = new Uri(url);
            return server.TrimEnd('/') + original.PathAndQuery;
        }

        private static async Task<bool> DownloadAsync(string url, FileInfo target)
        {
            try
            {
                Directory.CreateDirectory(target.DirectoryName);
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(new Uri(url), target.FullName);
                }
                target.Refresh();
                return target.Exists;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"MessagingEngine: {url} not downloaded. {ex.Message}");
                return false;
            }
        }
    }
}
