/*
 * Decides whether a message may be shown under its category by running checks in a fixed order and
 * stopping at the first failure. The category must exist in the configuration and must not be
 * disabled by an AD policy or by the app's saved preferences. Unless the message opts out of
 * throttling, it must also respect the category's spacing since the last display and its
 * per-session limit. That limit counts displayed history plus other waiting messages, taken either
 * from the shared queue or from the schedule of messages that need no request. Each outcome is a
 * CategoryResult with a ReasonType, and exceptions become a Fail with Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenericMessagingAddin.Model;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.Services.Cloud;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Services.Preferences;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Preference;
using GenericMessagingAddin.Services.Repositories.Schedule;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Shared;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class CategoryEvaluationAgent
    {
        public static async Task<CategoryResult> Evaluate(Message message, AddinConfiguration config,
            IPolicyAgent policyAgent, IMessageTransactionAgent transactionAgent, IMessagePreferenceAgent preferenceAgent,
            IMessageRespository messageRepository, ICampaignDigestManager campaignDigestManager, INoRequestedMessageScheduleAgent noRequestedMessageScheduleAgent)
        {            
            try
            {
                //Get message category evaluation
                if (config?.CategoryList == null || !config.CategoryList.Any())
                {
                    LogUtil.Logger.Warn(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because invalid config file.", message.Title, message.Id));
                    return new CategoryResult(EvaluationResult.Fail, ReasonType.InvalidConfig);
                }

                if (string.IsNullOrEmpty(message.Category))
                {
                    LogUtil.Logger.Warn(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because invalid category.", message.Title, message.Id));
                    return new CategoryResult(EvaluationResult.Fail, ReasonType.InvalidCategory);
                }

                var categoryName = message.Category;
                var categoryList = config.CategoryList.ToList();
                // Matching ignores case and skips blank CategoryIds; with duplicate ids the first
                // entry's settings apply.
                var matchedCategory = categoryList.FirstOrDefault(x =>
                    !string.IsNullOrWhiteSpace(x.CategoryId) && x.CategoryId.Equals(categoryName, StringComparison.OrdinalIgnoreCase));

                if (matchedCategory == null)
                {
                    LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because category: {2} not found in config.", message.Title, message.Id, categoryName));
                    return new CategoryResult(EvaluationResult.Fail, ReasonType.CategoryNotFound, "message category: " + message.Category);
                }

                //Check AD polices
                var adPolicies = await policyAgent.GetAppCategoryPoliciesAsync(message.Association);
                // A Marketing policy also governs Services messages; FirstOrDefault takes
                // whichever exact or Marketing policy comes first in the list. Only an explicit
                // Disabled value blocks, and no policy means no restriction.
                var adPolicy = adPolicies.FirstOrDefault(x => (!string.IsNullOrWhiteSpace(x.CategoryId) && x.CategoryId.Equals(categoryName, StringComparison.OrdinalIgnoreCase)) || ("Marketing".Equals(x.CategoryId, StringComparison.OrdinalIgnoreCase) && "Services".Equals(categoryName, StringComparison.OrdinalIgnoreCase)));
                if (adPolicy != null && adPolicy.Value == Preference.Disabled)
                {
                    LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because category: {2} was disabled by the AD policy", message.Title, message.Id, categoryName));
                    return new CategoryResult(EvaluationResult.Fail, ReasonType.CategoryDisabledByAd);
                }

                //Check Message preferences
                var preferences = preferenceAgent.GetPreferencesByApp(message.Association);
                // Through ref, preferences may gain a synthesized Services item that mirrors the
                // Marketing preference.
                AdjustPreferenceItems(config, message.Association, ref preferences);
                var categoryPreferences = preferences.Where(p => p.Type.Equals(categoryName, StringComparison.OrdinalIgnoreCase));
                // Only the first matching preference counts, and IsEnabled 0 means disabled; with
                // no match the category is not blocked here. The synthesized Services item is
                // appended last, so an existing Services preference outranks it.
                if (categoryPreferences.Any() && categoryPreferences.FirstOrDefault().IsEnabled == 0)
                {
                    LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because category: {2} is disabled from settings", message.Title, message.Id, categoryName));
                    return new CategoryResult(EvaluationResult.Fail, ReasonType.CategoryDisableBySettings, "category[" + categoryName + "] is disabled from settings");
                }
                else
                {
                    // The bypass comes after the disable checks, so it skips only the spacing and
                    // per-session limits.
                    if (message.IgnoreCategoryThrottleControl == true)
                    {
                        LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} ignore Category throttle control and Passed.  Category: {2}", message.Title, message.Id, categoryName));
                        return new CategoryResult(EvaluationResult.Pass, ReasonType.Unknown);
                    }

                    //Check message category and history record
                    var sessionDuration = ParseTimeSpan(matchedCategory.SessionDuration);
                    var sessionSpacing = ParseTimeSpan(matchedCategory.SessionSpacing);
                    var allowdPerSession = 0;
                    if (sessionDuration == null || sessionSpacing == null || !int.TryParse(matchedCategory.PerSession, out allowdPerSession))
                    {
                        LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because category: SessionDuration, SessionSpacing or PerSession for category {2} is not valid", message.Title, message.Id, categoryName));
                        return new CategoryResult(EvaluationResult.Fail, ReasonType.InvalidCategorySettings);
                    }

                    // sessionDuration is passed as the span for Displayed history; every returned
                    // record counts toward the per-session limit below.
                    var records = transactionAgent.GetHistoryForCategory(matchedCategory.CategoryId,
                        TransactionType.Displayed, sessionDuration.Value);
                    var historyRecordCount = records.Count();
                    LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Records: {0} for category {1} within timespan.", records.Count(), categoryName));
                    if (records.Any())
                    {
                        // Only the newest display sets the spacing. Example: spacing "0:1:00:00"
                        // and a display 20 minutes ago give 20 minutes, under one hour, so the
                        // message fails.
                        var latest = records.OrderBy(x => x.Occurance).LastOrDefault();
                        var distance = DateTime.Now - latest.Occurance;
                        if (distance < sessionSpacing.Value)
                        {
                            LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because not enough time since last occurance.", message.Title, message.Id));
                            return new CategoryResult(EvaluationResult.Fail, ReasonType.NotEnoughTimeSinceLastOccurance);
                        }
                    }

                    //Get more count in queue
                    var countInQueue = await GetCountInQueue(message.Id, matchedCategory.CategoryId, message.RequestRequired, messageRepository, campaignDigestManager, noRequestedMessageScheduleAgent);

                    // Example: PerSession "3" with 2 displays in the span and 1 other waiting
                    // message gives 3 >= 3 and fails; PerSession "0" fails every message.
                    if (historyRecordCount + countInQueue >= allowdPerSession)
                    {
                        LogUtil.Logger.Info(string.Format("CategoryEvaluationAgent: Message: {0}-{1} not allowed because already exceed limit per sesion", message.Title, message.Id));
                        return new CategoryResult(EvaluationResult.Fail, ReasonType.ExceedMaxAllowedPerSession);
                    }

                    return new CategoryResult(EvaluationResult.Pass, ReasonType.Unknown);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any check or awaited call, such as a failing repository, end as
                // a Fail, so errors block the message rather than letting it through.
                LogUtil.Logger.Error("Exception while CategoryEvaluationAgent.Evaluate. ErrMsg: " + ex.Message);
                return new CategoryResult(EvaluationResult.Fail, ReasonType.Unknown);
            }
        }

        /// <summary>
        /// Counts other waiting messages of the category: the request path hands msgId to the
        /// shared queue agent, and the schedule path skips that id itself.
        /// </summary>
        private static async Task<int> GetCountInQueue(Guid msgId, string categoryId, string requestRequired, IMessageRespository messageRepository, ICampaignDigestManager campaignDigestManager, INoRequestedMessageScheduleAgent noRequestedMessageScheduleAgent)
        {
            var countInQueue = 0;
            // Only the string "true" in any casing selects the queue; anything else, including
            // null, uses the schedule.
            if ("true".Equals(requestRequired, StringComparison.InvariantCultureIgnoreCase))
            {
                countInQueue = QueueAgent.GetInstance().GetCountInQueueAndExcludeId(categoryId, msgId);
            }
            else
            {
                var scheduledMessages = noRequestedMessageScheduleAgent.GetAllScheduled();
                // With nothing scheduled the count is 0 and the message sources are never read.
                if (scheduledMessages == null || !scheduledMessages.Any())
                {
                    return countInQueue;
                }

                var localMessages = await messageRepository.GetAllMessagesAsync();
                var campaignDigestMessages = await campaignDigestManager.GetAllMessagesAsync();
                // Local messages come before campaign digest messages, so for a shared Id the
                // local copy's category is the one checked, and schedule entries found in neither
                // source are not counted.
                var allMessages = new List<Message>();
                allMessages.AddRange(localMessages);
                allMessages.AddRange(campaignDigestMessages);

                foreach (var scheduledMessage in scheduledMessages)
                {
                    if (scheduledMessage.MessageId != msgId)
                    {
                        var queuedMessage = allMessages.FirstOrDefault(m => m.Id == scheduledMessage.MessageId);
                        // This category match is case-insensitive, like the matches in Evaluate,
                        // so a schedule entry whose category differs only in case is counted.
                        if (queuedMessage != null && queuedMessage.Category?.Equals(categoryId, StringComparison.OrdinalIgnoreCase) == true)
                        {
                            countInQueue++;
                        }
                    }
                }
            }

            return countInQueue;
        }

        /// <summary>
        /// If the configuration has a Services category, appends a preference of that type for
        /// appId taking IsEnabled from the first Marketing preference, so disabling Marketing also
        /// disables Services. These names are matched with ordinal, case-sensitive equality, and
        /// nothing changes when either is absent.
        /// </summary>
        private static void AdjustPreferenceItems(AddinConfiguration config, string appId, ref IEnumerable<PreferenceItem> preferenceItems)
        {
            //Current app as services, campaign as type
            var matchedCategory = config.CategoryList.FirstOrDefault(x => x.CategoryId == "Services");
            if (matchedCategory == null)
            {
                return;
            }

            var campaignPreferences = preferenceItems.Where(x => x.Type == "Marketing");
            if (!campaignPreferences.Any())
            {
                return;
            }

            preferenceItems = preferenceItems.Concat(new[] {new PreferenceItem(appId, matchedCategory.CategoryId, campaignPreferences.FirstOrDefault().IsEnabled)});
        }

        /// <summary>
        /// Accepts only the invariant d:h:mm:ss form: "1:0:00:00" is one day and "0:2:30:00" two
        /// and a half hours. Blank or non-matching text yields null, which Evaluate reports as
        /// InvalidCategorySettings.
        /// </summary>
        private static TimeSpan? ParseTimeSpan(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            if (TimeSpan.TryParseExact(text, @"d\:h\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            return null;
        }

        public enum ReasonType
        {
            Unknown,
            InvalidConfig,
            InvalidCategory,
            CategoryNotFound,
            CategoryDisabledByAd,
            InvalidCategorySettings,
            CategoryDisableBySettings,
            NotEnoughTimeSinceLastOccurance,
            ExceedMaxAllowedPerSession
        }

        /// <summary>
        /// Immutable outcome of Evaluate; ExtraInfo defaults to empty and carries detail only for
        /// some failures.
        /// </summary>
        public struct CategoryResult
        {
            public CategoryResult(EvaluationResult result, ReasonType reason, string extraInfo = "")
            {
                OverallResult = result;
                Reason = reason;
                ExtraInfo = extraInfo;
            }

            public EvaluationResult OverallResult { get; }
            public ReasonType Reason { get; }
            public string ExtraInfo { get; }
        }
    }
}
