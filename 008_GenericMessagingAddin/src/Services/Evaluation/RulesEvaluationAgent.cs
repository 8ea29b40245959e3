/*
 * Decides whether a message may be shown by running its two JSON-logic rule sets, and supplies the
 * custom operators those rules can call. The static constructor registers six operator handlers
 * once. Evaluate then runs CommonRules against a bare FilterDataSource and, only if those pass,
 * runs SmartMessageRules against a data source that carries the message id, its transaction
 * history, the first-run date, the creation date and the transaction agent. Each handler reads
 * that data source, and when it rejects a message it records a readable reason in the shared
 * ErrorDescription map under the message id. Evaluate clears that entry before the smart rules run
 * and reads it back on failure to fill RulesResult.ExtraInfo.
 */
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Evaluation.DataSource;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Utilities;
using Evritra.Modern.Notifications;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Jsonlogic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GenericMessagingAddin.Services.Evaluation
{
    /// <summary>
    /// Static, so the operator registration and the ErrorDescription map are shared by every caller
    /// in the process.
    /// </summary>
    public static class RulesEvaluationAgent
    {
        /// <summary>
        /// Exact pattern for the MessageCreateDate string read by the creation-proximity operator:
        /// four-digit year, two-digit month and day, a literal T, then 24-hour time with seconds
        /// and no offset or fraction.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// Exact TimeSpan pattern for every span argument in the rules: days, hours, minutes and
        /// seconds separated by escaped colons, so "1:2:03:04" parses as 1 day, 2 hours, 3 minutes
        /// and 4 seconds. Minutes and seconds need two digits, and a sign is not part of the
        /// pattern, so parsed spans are never negative.
        /// </summary>
        private const string TimeSpanFormat = "d\\:h\\:mm\\:ss";

        /// <summary>
        /// Tells the caller which rule set caused a failure.
        /// </summary>
        public enum ReasonType
        {
            /// <summary>
            /// Used both for a pass and for a failure raised by an exception in Evaluate, so it
            /// does not by itself mean failure.
            /// </summary>
            Unknown,
            CommonRules,
            SmartMessageRules,
        }

        /// <summary>
        /// Last rejection reason per message id, written by the operator handlers and read by
        /// Evaluate. Handlers overwrite any earlier entry, so if several operators in one rule tree
        /// fail, the reason kept is from whichever wrote last. A concurrent dictionary is used
        /// because the map is static and evaluations may run on several threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, string> ErrorDescription= new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// Runs once before the class is first used, so the operators exist before any rule is
        /// processed. The string keys are the operator names that rule JSON must use to reach each
        /// handler.
        /// </summary>
        static RulesEvaluationAgent()
        {
            LogicOperators.AddOperator("HistoricalCondition.Repeat", OnHistoricalRepeatRule);
            LogicOperators.AddOperator("TimeBound.Repeat", OnTimeBoundRepeatRule);
            LogicOperators.AddOperator("TimeBound.MessageCreatedProximity", OnTimeBoundMsgCreateProximityRule);
            LogicOperators.AddOperator("TimeBound.MessageReceiveProximity", OnTimeBoundMsgReceiveProximityRule);
            LogicOperators.AddOperator("TimeBound.OOBEProximity", OnTimeBoundOOBEProximityRule);

            LogicOperators.AddOperator("PnP.Device", OnPnpDeviceRule);
        }

        /// <summary>
        /// Returns Pass only when every non-blank rule set is truthy; a message with neither rule
        /// set passes. Any exception in either evaluation is logged and turned into Fail with
        /// reason Unknown.
        /// </summary>
        public static RulesResult Evaluate(GenericMessagingAddin.Model.Message message, GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation.MachineInformation machineInfo, IMessageTransactionAgent transactionAgent)
        {
            try
            {                
                // The rules are held as JSON tokens; turning them into strings is only used to
                // test for blank rules and to log them.
                string commonRules = message.CommonRules?.ToString();
                string smartMessageRules = message.SmartMessageRules?.ToString();

                // Common rules are checked first and need no message data, so a failure here
                // returns before the history is loaded.
                if (!string.IsNullOrWhiteSpace(commonRules))
                {
                    // The data source is created with none of the message fields set, so operators
                    // that need MessageId or history are not given them at this stage.
                    if (!new LogicProcessor().Evaluate(message.CommonRules, new FilterDataSource()).IsTruthy())
                    {
                        LogUtil.Logger.Info($"commonRules: {commonRules} not applicable for message: {message.Title}-{message.Id}.");
                        return new RulesResult(EvaluationResult.Fail, ReasonType.CommonRules);
                    }
                }

                // Smart rules get the full data source; the history is fetched only when these
                // rules exist.
                if (!string.IsNullOrWhiteSpace(smartMessageRules))
                {
                    var history = transactionAgent.GetHistory(message.Id);
                    var dataSource = new FilterDataSource()
                    {
                        MessageId = message.Id,
                        MessageHistory = history,
                        OobeDateTime = machineInfo.FirstRunDate,
                        MessageCreateDate = message.DateCreated,
                        TransactionAgent = transactionAgent
                    };
                    // Drops any reason left by an earlier evaluation of this message, so a reason
                    // read below can only come from this run. If this were removed, a stale reason
                    // could be reported for a failure that wrote none.
                    ErrorDescription.TryRemove(message.Id, out _);

                    // A failure may come from a built-in operator that writes no reason, so the
                    // reason lookup below can miss and the result then has an empty ExtraInfo.
                    if (!new LogicProcessor().Evaluate(message.SmartMessageRules, dataSource).IsTruthy())
                    {
                        LogUtil.Logger.Info($"smartMessageRules: {smartMessageRules} not applicable for message: {message.Title}-{message.Id}.");
                        if(ErrorDescription.TryGetValue(message.Id, out string description))
                        {
                            return new RulesResult(EvaluationResult.Fail, ReasonType.SmartMessageRules, description);
                        }
                        return new RulesResult(EvaluationResult.Fail, ReasonType.SmartMessageRules);
                    }
                }


                // Reaching here means each rule set was blank or truthy.
                return new RulesResult(EvaluationResult.Pass, ReasonType.Unknown);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception occurs while evaluate rules. ErrMsg: " + e.Message);
            }

            return new RulesResult(EvaluationResult.Fail, ReasonType.Unknown);
        }

        /// <summary>
        /// Reads the optional DuplicateMessageList array from a rule argument and keeps the entries
        /// that parse as GUIDs, silently skipping the rest. A missing property or a null token
        /// gives an empty list; if reading the property throws, the error is logged and the empty
        /// list is returned.
        /// </summary>
        private static List<Guid> GetDuplicateMessageIds(JToken ruleToken)
        {
            List<Guid> list = new List<Guid>();
            try
            {
                var duplicateMessageList = ruleToken?.Value<JArray>(@"DuplicateMessageList")?.ToList();
                if (duplicateMessageList != null && duplicateMessageList.Any())
                {
                    foreach (var item in duplicateMessageList)
                    {
                        if (Guid.TryParse(item.ToString(), out var guid))
                        {
                            list.Add(guid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while GetDuplicateMessageIds. ErrMsg: " + e.Message);
            }
            return list;
        }

        /// <summary>
        /// Handler for HistoricalCondition.Repeat. Its argument object gives RepeatNumber,
        /// DaysBetweenRepeat and an optional DuplicateMessageList. It rejects the message when any
        /// listed duplicate, or the message itself, has been displayed RepeatNumber times or more,
        /// or was last displayed fewer than DaysBetweenRepeat days ago. Example: RepeatNumber "3",
        /// two displays, the last 5 days ago, DaysBetweenRepeat "7": the count check passes because
        /// 2 &lt; 3, but 5 &lt; 7 fails the rule.
        /// </summary>
        private static object OnHistoricalRepeatRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            // Declared outside the try so the catch block can still key its reason by the id.
            Guid msgId = Guid.Empty;
            try
            {
                msgId = GetGuidValue(data, "MessageId");
                // Without an id there is no key to store a reason under, so the rule fails with no
                // description.
                if (msgId == Guid.Empty)
                {
                    return false;
                }

                var repeatNum = args[0].Value<string>("RepeatNumber");
                var daysBetweenRepeat = args[0].Value<string>("DaysBetweenRepeat");
                var list = GetDuplicateMessageIds(args[0]);
                // The cast requires the data source to hold an enumerable of TransactionItem or
                // null here; any other type throws and lands in the catch.
                var messageHistory = (IEnumerable<TransactionItem>)data.GetValueByName("MessageHistory");

                LogUtil.Logger.Info($"OnHistoricalRepeatRule: repeatNum: {repeatNum}, daysBetweenRepeat: {daysBetweenRepeat}, duplicateMsgs: {string.Join(",", list)}");
                IMessageTransactionAgent transactionAgent = (IMessageTransactionAgent)data.GetValueByName("TransactionAgent");
                // The agent is only needed to load duplicate histories, so its absence is an error
                // only when duplicates are listed.
                if (list.Any() && transactionAgent == null)
                {
                    LogUtil.Logger.Error($"OnHistoricalRepeatRule: Failed to get TransactionAgent");
                    var description = $"HistoricalCondition.Repeat: Failed to get TransactionAgent";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // Collects the histories of all duplicates into one list; the loop below filters
                // it back by message id.
                List<TransactionItem> history = new List<TransactionItem>();
                foreach (var msg in list)
                {
                    history.AddRange(transactionAgent.GetHistory(msg));
                }

                // A value that does not parse leaves max at 0, which is handled just below. An
                // unparsed DaysBetweenRepeat leaves days at 0, so the day-gap checks can only fail
                // for occurrences in the future.
                _ = int.TryParse(repeatNum, out int max);
                _ = int.TryParse(daysBetweenRepeat, out int days);
                // A missing or non-positive RepeatNumber switches the rule off: it passes without
                // looking at any history.
                if (max <= 0)
                {
                    LogUtil.Logger.Error($"OnHistoricalRepeatRule: Invalid repeatNum: {repeatNum}");
                    return true;
                }

                if (list != null && list.Any() && history != null && history.Any())
                {
                    foreach (var msg in list)
                    {
                        // Only Displayed transactions count as repeats; other transaction types in
                        // the history are ignored.
                        var duplicateHistory = history.Where(h => (h.Type == TransactionType.Displayed && h.MessageId == msg));
                        if (duplicateHistory.Count() >= max)
                        {
                            LogUtil.Logger.Info($"OnHistoricalRepeatRule: The number of occurances of duplicate message: {msg} exceed the max repeat number");
                            var description = $"HistoricalCondition.Repeat: The number of occurances of duplicate message: {msg} exceed the max repeat number.duplicate occurances count:{duplicateHistory.Count()}, max repeat number:{max}";
                            ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                            return false;
                        }
                        // Sorting by Occurance and taking the last entry gives the most recent
                        // display of this duplicate.
                        var last = duplicateHistory.OrderBy(d => d.Occurance).LastOrDefault();
                        var gap = DateTime.Now - last.Occurance;
                        // TotalDays is fractional, so 6.5 days against a setting of 7 still fails.
                        if (gap.TotalDays < days)
                        {
                            LogUtil.Logger.Info($"OnHistoricalRepeatRule: The number of days of duplicate message: {msg} is less than days between repeats.");
                            var description = $"HistoricalCondition.Repeat: The number of days of duplicate message: {msg} is less than days between repeats. total days:{gap.TotalDays}, days between:{days}";
                            ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                            return false;
                        }
                    }
                }

                // A message with no history of its own has never been shown, so it passes once the
                // duplicate checks are done.
                if (messageHistory == null || !messageHistory.Any())
                {
                    LogUtil.Logger.Info($"OnHistoricalRepeatRule: No history for message.");
                    return true;
                }
                // The same count-then-gap test as for duplicates, applied to this message's own
                // displays.
                var messageDisplayed = messageHistory.Where(h => h.Type == TransactionType.Displayed);
                if (messageDisplayed.Count() >= max)
                {
                    LogUtil.Logger.Info($"EvaluateHistoricalRepeat: Exceed the max repeat number.");
                    var description = $"HistoricalCondition.Repeat: Exceed the max repeat number. history display occurances.count:{messageDisplayed.Count()}, max repeat number:{max}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                var lastDisplayed = messageDisplayed.OrderBy(d => d.Occurance).LastOrDefault();
                var timespan = (DateTime.Now - lastDisplayed.Occurance);
                if (timespan.TotalDays < days)
                {
                    LogUtil.Logger.Info($"EvaluateHistoricalRepeat: The number of days is less than the days specified between repeats.");
                    var description = $"HistoricalCondition.Repeat: Exceed the max repeat number. history display occurances.count:{messageDisplayed.Count()}, max repeat number:{max}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while OnHistoricalRepeatRule. ErrMsg: " + e.Message);
                var description = "HistoricalCondition.Repeat: Exception ErrMsg: " + e.Message;
                ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
            }
            return false;
        }

        /// <summary>
        /// Handler for TimeBound.Repeat. Its argument gives RepeatNumber and TimespanBetween in
        /// TimeSpanFormat. The message passes until it has been displayed RepeatNumber times, and
        /// each new display needs at least TimespanBetween since the last. Example: RepeatNumber
        /// "2", TimespanBetween "1:0:00:00", one display 30 hours ago: 1 &lt; 2 and 30 hours is at
        /// least 24 hours, so the result then depends on the close-reason check.
        /// </summary>
        private static object OnTimeBoundRepeatRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            Guid msgId = Guid.Empty;
            try
            {
                msgId = GetGuidValue(data, "MessageId");
                if (msgId == Guid.Empty)
                {
                    return false;
                }

                var repeatNum = args[0].Value<string>("RepeatNumber");
                var timespanBetween = args[0].Value<string>("TimespanBetween");
                var messageHistory = (IEnumerable<TransactionItem>)data.GetValueByName("MessageHistory");
                LogUtil.Logger.Info($"OnTimeBoundRepeatRule: repeatNum: {repeatNum}, timespanBetween: {timespanBetween}");
                _ = int.TryParse(repeatNum, out int max);

                TimeSpan maxTimespan;
                // A span that does not match the pattern, or a RepeatNumber that is missing or not
                // positive, switches the rule off and it passes.
                if (!TimeSpan.TryParseExact(timespanBetween, TimeSpanFormat, CultureInfo.InvariantCulture, out maxTimespan) || max <= 0)
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: Invalid repeatNum: {repeatNum} or timespanBetween: {timespanBetween}");
                    return true;
                }
                // With no history, or no display in it, there is nothing to limit, so the message
                // passes.
                if (messageHistory == null || !messageHistory.Any())
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: No history for msg.");
                    return true;
                }

                var messageDisplayed = messageHistory.Where(h => h.Type == TransactionType.Displayed);
                if (!messageDisplayed.Any())
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: Message did not displayed yet.");
                    return true;
                }


                // Count limit is checked before the time gap, so a message at its limit reports
                // the count reason even if enough time has passed.
                if (messageDisplayed.Count() >= max)
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: Message exceed the max repeat number.");
                    var description = $"TimeBound.Repeat: Exceed the max repeat number. history display occurances.count:{messageDisplayed.Count()}, max repeat number:{max}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                var lastDisplayed = messageDisplayed.OrderBy(d => d.Occurance).LastOrDefault();
                // DateTime.Now is local time, so the Occurance values are taken to be local as
                // well.
                var delta = DateTime.Now - lastDisplayed.Occurance;
                if (delta < maxTimespan)
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: Not enough time has passed since the last display.");
                    var description = $"TimeBound.Repeat: Not enough time has passed since the last display.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // Checked last, only after the count and time limits allow another display; the
                // manager can still veto the repeat and supplies the reason text.
                if (MessageCloseReasonManager.GetInstance().NeedAbortRepeat(msgId, out string reason))
                {
                    LogUtil.Logger.Info($"OnTimeBoundRepeatRule: No Need to popup after checking close reason.");

                    var description = $"TimeBound.Repeat: No Need to popup after checking close reason. because {reason}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while OnTimeBoundRepeatRule. ErrMsg: " + e.Message);
                var description = "TimeBound.Repeat: Exception ErrMsg: " + e.Message;
                ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
            }
            return false;
        }

        /// <summary>
        /// Handler for TimeBound.MessageCreatedProximity. It passes when the time since the
        /// message's creation date lies within MinTimeSpan to MaxTimeSpan, with both ends included.
        /// Example: created 3 days ago with MinTimeSpan "2:0:00:00" and MaxTimeSpan "5:0:00:00"
        /// passes, while 6 days ago fails.
        /// </summary>
        private static object OnTimeBoundMsgCreateProximityRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            Guid msgId = Guid.Empty;
            try
            {
                msgId = GetGuidValue(data, "MessageId");
                if (msgId == Guid.Empty)
                {
                    return false;
                }

                var minTimespan = args[0].Value<string>("MinTimeSpan");
                var maxTimespan = args[0].Value<string>("MaxTimeSpan");
                // The creation date is read as a string, so the data source must hold it as text
                // or null; any other type throws and lands in the catch.
                var messageCreateDate = (string)data.GetValueByName("MessageCreateDate");
                LogUtil.Logger.Info($"OnTimeBoundMsgCreateProximityRule: minTimespan: {minTimespan}, maxTimespan: {maxTimespan}");
                // No creation date, or neither bound given, switches the rule off and it passes.
                if (string.IsNullOrWhiteSpace(messageCreateDate) || (string.IsNullOrWhiteSpace(minTimespan) && string.IsNullOrWhiteSpace(maxTimespan)))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgCreateProximityRule: messageCreateDate is null or white space or both minTimespan and maxTimespan are null or white space.");
                    return true;
                }
                else if (string.IsNullOrWhiteSpace(minTimespan) || string.IsNullOrWhiteSpace(maxTimespan))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgCreateProximityRule: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.");
                    var description = $"TimeBound.MessageCreatedProximity: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // DateTimeStyles.None with a pattern that has no offset gives an unspecified-kind
                // value, which the subtraction below treats as local time.
                if (!DateTime.TryParseExact(messageCreateDate, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime createDate))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgCreateProximityRule: Invalid create date: {messageCreateDate}.");
                    var description = $"TimeBound.MessageCreatedProximity: Invalid create date: {messageCreateDate}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // Both bounds must match TimeSpanFormat; if either one fails to parse, the rule
                // fails.
                if (!TimeSpan.TryParseExact(minTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan minBetween) || !TimeSpan.TryParseExact(maxTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan maxBetween))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgCreateProximityRule: Invalid minTimespan: {minTimespan} or maxTimespan: {maxTimespan}.");
                    var description = $"TimeBound.MessageCreatedProximity: Invalid minTimespan: {minTimespan} or maxTimespan: {maxTimespan}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // A creation date in the future gives a negative span, which is below any parsed
                // minimum, so the rule fails.
                var span = DateTime.Now - createDate;
                if (span >= minBetween && span <= maxBetween)
                {
                    return true;
                }
                else
                {
                    var description = $"TimeBound.MessageCreatedProximity: Not within the time frame. DateDifference:{span}, minTimespan: {minTimespan}, maxTimespan: {maxTimespan}";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                }

                return false;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while OnTimeBoundMsgCreateProximityRule. ErrMsg: " + e.Message);
                var description = "TimeBound.MessageCreatedProximity: Exception ErrMsg: " + e.Message;
                ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
            }
            return false;
        }

        /// <summary>
        /// Handler for TimeBound.MessageReceiveProximity. It measures the time since the earliest
        /// Installed transaction of the message and passes when that time lies within MinTimeSpan
        /// to MaxTimeSpan, both ends included.
        /// </summary>
        private static object OnTimeBoundMsgReceiveProximityRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            Guid msgId = Guid.Empty;
            try
            {
                msgId = GetGuidValue(data, "MessageId");
                if (msgId == Guid.Empty)
                {
                    return false;
                }

                var minTimespan = args[0].Value<string>("MinTimeSpan");
                var maxTimespan = args[0].Value<string>("MaxTimeSpan");
                var messageHistory = (IEnumerable<TransactionItem>)data.GetValueByName("MessageHistory");
                LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: minTimespan: {minTimespan}, maxTimespan: {maxTimespan}");
                // Both bounds blank switches the rule off; exactly one blank is a rule error and
                // fails.
                if (string.IsNullOrWhiteSpace(minTimespan) && string.IsNullOrWhiteSpace(maxTimespan))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: both minTimespan and maxTimespan are null or white space.");
                    return true;
                }
                else if (string.IsNullOrWhiteSpace(minTimespan) || string.IsNullOrWhiteSpace(maxTimespan))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.");
                    var description = $"TimeBound.MessageReceiveProximity: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }
                // Bounds are validated before the history is looked at, so bad bounds fail the
                // rule even for a message with no history.
                if (!TimeSpan.TryParseExact(minTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan minBetween) || !TimeSpan.TryParseExact(maxTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan maxBetween))
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: Invalid minTimespan: {minTimespan} or maxTimespan:{maxTimespan} for message.");
                    var description = $"TimeBound.MessageReceiveProximity: Invalid minTimespan: {minTimespan} or maxTimespan:{maxTimespan} for message.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // With no history, or no Installed transaction in it, there is no receive time to
                // measure from, so the message passes.
                if (messageHistory == null || !messageHistory.Any())
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: No history for msg.");
                    return true;
                }

                // Ordering before filtering keeps the Installed entries in time order, so First
                // below is the earliest receipt.
                var receivedDates = messageHistory.OrderBy(d => d.Occurance).Where(h => h.Type == TransactionType.Installed);
                if (!receivedDates.Any())
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: Message did not received yet.");
                    return true;
                }
                var receivedDateDifference = DateTime.Now - receivedDates.First().Occurance;
                // Fails both when too little time has passed and when too much has, although the
                // logged text only mentions the first case.
                if (receivedDateDifference < minBetween || receivedDateDifference > maxBetween)
                {
                    LogUtil.Logger.Info($"OnTimeBoundMsgReceiveProximityRule: Not enough time has passed since message.");
                    var description = $"TimeBound.MessageReceiveProximity: Not enough time has passed since message.receivedDateDifference：{receivedDateDifference}, minTimespan: {minTimespan}, maxTimespan:{maxTimespan} ";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while OnTimeBoundMsgReceiveProximityRule. ErrMsg: " + e.Message);
                var description = "TimeBound.MessageReceiveProximity: Exception ErrMsg: " + e.Message;
                ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
            }
            return false;
        }

        /// <summary>
        /// Handler for TimeBound.OOBEProximity. It passes when the time since the machine's
        /// first-run date lies within MinTimeSpan to MaxTimeSpan, both ends included. Blank and
        /// invalid bounds are handled as in the receive-proximity handler.
        /// </summary>
        private static object OnTimeBoundOOBEProximityRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            Guid msgId = Guid.Empty;
            try
            {
                msgId = GetGuidValue(data, "MessageId");
                if (msgId == Guid.Empty)
                {
                    return false;
                }

                var minTimespan = args[0].Value<string>("MinTimeSpan");
                var maxTimespan = args[0].Value<string>("MaxTimeSpan");
                // A missing or wrongly typed first-run date comes back as DateTimeOffset.MaxValue,
                // which makes the difference computed below hugely negative, so the window check
                // fails.
                var oobeDate = GetDateTimeOffsetValue(data, "OobeDateTime");
                LogUtil.Logger.Info($"OnTimeBoundOOBEProximityRule: minTimespan: {minTimespan}, maxTimespan: {maxTimespan}");
                if (string.IsNullOrWhiteSpace(minTimespan) && string.IsNullOrWhiteSpace(maxTimespan))
                {
                    LogUtil.Logger.Info($"OnTimeBoundOOBEProximityRule: both minTimespan and maxTimespan are null or white space.");
                    return true;
                }
                else if (string.IsNullOrWhiteSpace(minTimespan) || string.IsNullOrWhiteSpace(maxTimespan))
                {
                    LogUtil.Logger.Info($"OnTimeBoundOOBEProximityRule: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.");
                    var description = $"TimeBound.OOBEProximity: minTimespan: {minTimespan} or maxTimespan: {maxTimespan} are null or white space.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }
                if (!TimeSpan.TryParseExact(minTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan minBetween) || !TimeSpan.TryParseExact(maxTimespan, TimeSpanFormat, CultureInfo.InvariantCulture, out TimeSpan maxBetween))
                {
                    LogUtil.Logger.Info($"OnTimeBoundOOBEProximityRule: Invalid minTimespan: {minTimespan} or maxTimespan: {maxTimespan}.");
                    var description = $"TimeBound.OOBEProximity: Invalid minTimespan: {minTimespan} or maxTimespan: {maxTimespan}.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                    return false;
                }

                // DateTime.Now is converted to a DateTimeOffset with the local offset, so the
                // difference is taken on absolute time.
                var oobeDiff = DateTime.Now - oobeDate;
                if (oobeDiff >= minBetween && oobeDiff <= maxBetween)
                {
                    return true;
                }
                else
                {
                    var description = $"TimeBound.OOBEProximity: Not within the time frame. oobeDateDifference:{oobeDiff}, minTimespan: {minTimespan} , maxTimespan: {maxTimespan}.";
                    ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
                }
                return false;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while OnTimeBoundOOBEProximityRule. ErrMsg: " + e.Message);
                var description = "TimeBound.OOBEProximity: Exception ErrMsg: " + e.Message;
                ErrorDescription.AddOrUpdate(msgId, key => { return description; }, (key, oldvalue) => { return description; });
            }
            return false;
        }

        /// <summary>
        /// Handler for PnP.Device. Its argument gives Name, Path and Value, where Value is either
        /// "*", which matches without any device lookup, or a '|'-separated list of hardware ids
        /// whose entries are trimmed before matching. Example: "A | B" becomes the two ids "A" and
        /// "B". Unlike the other handlers, it has no try block and writes no reason to
        /// ErrorDescription.
        /// </summary>
        private static object OnPnpDeviceRule(IJsonLogicProcessor processor, JToken[] args, object data)
        {
            var name = args[0].Value<string>("Name");
            var path = args[0].Value<string>("Path");
            var value = args[0].Value<string>("Value");
            if (value == "*")
            {
                return true;
            }
            string[] targetIds = value.Split('|').Select(p => p.Trim()).ToArray();
            return PnpDeviceIdDetector.IsHardwareIdsMatch(name, path, targetIds);
        }

        /// <summary>
        /// Returns the named value only when it is boxed as a DateTimeOffset; any other type, null
        /// or lookup exception gives DateTimeOffset.MaxValue, which callers must treat as absent.
        /// </summary>
        private static DateTimeOffset GetDateTimeOffsetValue(object data, string name)
        {
            try
            {
                if(data.GetValueByName(name) is DateTimeOffset dateTimeOffset)
                {
                    return dateTimeOffset;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{name} not found in data. ErrMsg: {ex.Message}");
            }
            return DateTimeOffset.MaxValue;
        }

        /// <summary>
        /// Returns the named value only when it is boxed as a Guid; otherwise, or when the lookup
        /// throws, it returns Guid.Empty, which each handler treats as having no message id.
        /// </summary>
        private static Guid GetGuidValue(object data, string name)
        {
            try
            {
                if (data.GetValueByName(name) is Guid guid)
                {
                    return guid;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{name} not found in data. ErrMsg: {ex.Message}");
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Immutable result of Evaluate: the pass or fail outcome, the rule set that decided it,
        /// and any recorded reason text.
        /// </summary>
        public struct RulesResult
        {
            /// <summary>
            /// ExtraInfo defaults to an empty string rather than null, so callers can use it
            /// without a null check when no reason was recorded.
            /// </summary>
            public RulesResult(EvaluationResult result, ReasonType reason, string extraInfo = "")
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
