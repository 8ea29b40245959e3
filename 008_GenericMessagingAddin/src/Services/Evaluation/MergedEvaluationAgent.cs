/*
 * Decides whether one message may be shown by running it through a fixed chain of checks and
 * returning the first failure as a MergedEvalResult. The constructor gets most collaborators from
 * the shared instance container and builds the preference repository itself. EvaluateMessageAsync
 * wraps the private EvaluateMessage so that any exception becomes an Unknown result with reason
 * Error instead of reaching the caller. EvaluateMessage loads configuration once. Depending on the
 * flags in actionType, it then runs the ordered rule checks, the category check, or both, and
 * stops at the first check that does not pass.
 */
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Cloud;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Preferences;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Preference;
using GenericMessagingAddin.Services.Repositories.Schedule;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;
using GenericMessagingAddin.Shared.Telemetry;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using Evritra.VantageService.Utilities;
using System;
using System.Threading.Tasks;
using static GenericMessagingAddin.Shared.Telemetry.EventFactory.Constants;

namespace GenericMessagingAddin.Services.Evaluation
{
    public class MergedEvaluationAgent : IMessageEvaluationAgent
    {
        /// <summary>
        /// These are set once in the constructor and reused for every evaluation; several are
        /// handed as arguments to the static evaluators rather than resolved by them.
        /// </summary>
        private readonly IConfigAgent _configAgent;
        private readonly IMessageTransactionAgent _transactionAgent;
        private readonly IPolicyAgent _policyAgent;
        private readonly IMessagePreferenceAgent _preferenceAgent;
        private readonly IMachineInformationAgent _machineInformationAgent;
        private readonly IMessageRespository _messageRepository;
        private readonly ICampaignDigestManager _campaignDigestManager;
        private readonly INoRequestedMessageScheduleAgent _noRequestedMessageScheduleAgent;
        public MergedEvaluationAgent()
        {
            // Services are looked up when the agent is constructed, not on each evaluation call.
            var container = InstanceContainer.GetInstance();
            _configAgent = container.Resolve<IConfigAgent>();
            _transactionAgent = container.Resolve<IMessageTransactionAgent>();
            _policyAgent = container.Resolve<IPolicyAgent>();
            _machineInformationAgent = container.Resolve<IMachineInformationAgent>();
            _messageRepository = container.Resolve<IMessageRespository>();
            _campaignDigestManager = container.Resolve<ICampaignDigestManager>();
            _noRequestedMessageScheduleAgent = container.Resolve<INoRequestedMessageScheduleAgent>();

            // This agent is created directly instead of resolved, so each MergedEvaluationAgent
            // has its own MessagePreferenceRepository instance.
            _preferenceAgent = new MessagePreferenceRepository();
        }

        /// <summary>
        /// isRequestRequired is compared against message.RequestRequired by the first rule, and the
        /// default actionType of All is passed through unchanged.
        /// </summary>
        public async Task<MergedEvalResult> EvaluateMessageAsync(Message message, bool isRequestRequired, EvaluteActionType actionType = EvaluteActionType.All)
        {
            try
            {
                return await EvaluateMessage(message, isRequestRequired, actionType);
            }
            catch(Exception e)
            {
                // Exceptions from the configuration fetch and from any evaluator all land here and
                // are logged with the message title and id.
                LogUtil.Logger.Error($"MessageEvalAgent: Exception while evaluating message {message.Title}-{message.Id}. ErrMsg:{e.Message}");
                // Unknown with ReasonType.Error and empty reason and description strings, distinct
                // from the Fail results that rule rejections produce.
                return new MergedEvalResult(EvaluationResult.Unknown, ReasonType.Error, "", "");
            }
        }

        private async Task<MergedEvalResult> EvaluateMessage(Message message, bool isRequestRequired, EvaluteActionType actionType)
        {
            // Configuration is fetched before either flag is tested because both the revoked check
            // and the category evaluation use it.
            var configuration = await _configAgent.GetConfigurationAsync();
            // The rule checks run only when actionType shares at least one bit with OnlyRules;
            // otherwise the whole block is skipped.
            if ((actionType & EvaluteActionType.OnlyRules) != 0)
            {
                //Evaluate RequestRequired rule
                var requestRequiredEvalResult = RequestRequiredAgent.Evaluate(message.RequestRequired, isRequestRequired);
                // Every check follows this pattern: any OverallResult other than Pass, including
                // Unknown, is returned as Fail with the check's own ReasonType, its Reason as
                // text, and ExtraInfo where that evaluator supplies it.
                if (requestRequiredEvalResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: RequestRequired: Message {message.Title} is NOT applicable. Result: {requestRequiredEvalResult.OverallResult}. Reason: {requestRequiredEvalResult.Reason}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.RequestRequired, requestRequiredEvalResult.Reason.ToString(), "");
                }

                var formatVersionResult = FormatVersionAgent.Evaluate(message.FormatVersion);
                if (formatVersionResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: FormatVersion: Message {message.Title} is NOT applicable. Result: {formatVersionResult.OverallResult}. Reason: {formatVersionResult.Reason}, Description: {formatVersionResult.ExtraInfo}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.IncompatibleFormatVersion, formatVersionResult.Reason.ToString(), formatVersionResult.ExtraInfo);
                }

                // Machine info is read only after RequestRequired and FormatVersion, so a message
                // failing either of those is reported with that reason even when machine info or
                // config is missing.
                var machineInfo = _machineInformationAgent.GetSystemInformation();
                if (machineInfo == null || configuration == null)
                {
                    LogUtil.Logger.Error("MergedEvalAgent: Unable to evaluate " + message.Title + " because invalid machine info or config");
                    // This is the only step in the rule chain that returns Unknown rather than
                    // Fail, with reason MissingData.
                    return new MergedEvalResult(EvaluationResult.Unknown, ReasonType.MissingData, "invalid machine info or config", "");
                }

                //Evaluate Revoked rule
                var revokedEvalResult = RevokedAgent.Evaluate(message.Id, configuration.RevokedItemList);
                if (revokedEvalResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: Revoked: Message {message.Title} is NOT applicable. Result: {revokedEvalResult.OverallResult}. Reason: {revokedEvalResult.Reason}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.Revoked, revokedEvalResult.Reason.ToString(), "");
                }

                // The quiet-period evaluator is reached through GetInstance, unlike the other
                // checks, which are called as static methods.
                var oobequietPeriodResult = OOBEQuietPeriodAgent.GetInstance().Evaluate(message);
                if (oobequietPeriodResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: OOBEQuietPeriod: Message {message.Title} is NOT applicable. Result: {oobequietPeriodResult.OverallResult}. Reason: {oobequietPeriodResult.Reason}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.OOBEQuietPeriod, oobequietPeriodResult.Reason.ToString(), "");
                }

                //Evaluate if message has valid associated app to display to user
                var associatedAppResult = AssociatedAppEvaluationAgent.Evaluate(message);
                if (associatedAppResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: AssociatedApp: Message {message.Title} is NOT applicable. Result: {associatedAppResult.OverallResult}. Reason: {associatedAppResult.Reason}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.AssociatedApp, associatedAppResult.Reason.ToString(), "");
                }

                var displayDateResult = DisplayDateEvaluationAgent.Evaluate(message.DisplayStartDate, message.DisplayEndDate);
                if (displayDateResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: DisplayDate: Message {message.Title} is NOT applicable. Result: {displayDateResult.OverallResult}. Reason: {displayDateResult.Reason}, Description: {displayDateResult.ExtraInfo}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.DisplayDate, displayDateResult.Reason.ToString(), displayDateResult.ExtraInfo);
                }               

                //Evaluate rules in message body if it has any
                var rulesResult = RulesEvaluationAgent.Evaluate(message, machineInfo, _transactionAgent);
                // The body rules are the only check given machine info and the transaction agent.
                if (rulesResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: Rules: Message {message.Title} is NOT applicable. Result: {rulesResult.OverallResult}. Reason: {rulesResult.Reason}, Description: {rulesResult.ExtraInfo}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.Rules, rulesResult.Reason.ToString(), rulesResult.ExtraInfo);
                }

                // Reached only after every other rule has passed, so the AudienceTest action event
                // is logged only for messages that would otherwise qualify. The event is logged
                // before Fail is returned.
                if (message.AudienceTest)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: Message {message.Title} is NOT applicable cause it is AudienceTest message");
                    MessagingEvent evtActionNA = EventFactory.CreateMessageActionEvent(message.Association, message.Id.ToString(), message.Title,
                        message.SourceType.ToString(), message.SessionId, ActionType.AudienceTest, "", "", "");
                    EventLogger.GetInstance().Log(evtActionNA);

                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.AudienceTest, "AudienceTest is true", "");
                }
            }

            // Tested independently of the rule flag, so with both bits set the category check runs
            // only if every rule passed, because any rule failure has already returned.
            if ((actionType & EvaluteActionType.OnlyCategory) != 0)
            {
                //finally evaluate category
                var categoryResult = await CategoryEvaluationAgent.Evaluate(message, configuration, _policyAgent, _transactionAgent, _preferenceAgent, _messageRepository, _campaignDigestManager, _noRequestedMessageScheduleAgent);
                // Category evaluation is the only awaited check and receives all the
                // constructor-held collaborators apart from the machine information agent and the
                // config agent.
                if (categoryResult.OverallResult != EvaluationResult.Pass)
                {
                    LogUtil.Logger.Info($"MergedEvalAgent: Category: Message {message.Title} is NOT applicable. Result: {categoryResult.OverallResult}. Reason: {categoryResult.Reason}, Description: {categoryResult.ExtraInfo}");
                    return new MergedEvalResult(EvaluationResult.Fail, ReasonType.Category, categoryResult.Reason.ToString(), categoryResult.ExtraInfo);
                }
            }

            // Pass is returned when every selected check passes. It is also returned when
            // actionType shares no bit with either flag, in which case no check runs at all.
            return new MergedEvalResult(EvaluationResult.Pass, ReasonType.Pass, "", "");
        }
    }
}
