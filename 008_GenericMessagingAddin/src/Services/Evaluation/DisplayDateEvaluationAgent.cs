/*
 * Checks whether the current time falls within a message's display window given as two MM/dd/yyyy
 * strings. Omitting both dates passes and omitting only one fails. Otherwise the current local
 * time must lie from the start date's midnight up to, but not including, the midnight after the
 * end date, and parse errors become a Fail with Unknown.
 */
using System;
using System.Globalization;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class DisplayDateEvaluationAgent
    {
        public static DisplayDateResult Evaluate(string displayStartDate, string displayEndDate)
        {
            // Only the both-empty case passes; a window with one side missing is rejected below
            // rather than treated as open-ended.
            if (string.IsNullOrEmpty(displayStartDate) && string.IsNullOrEmpty(displayEndDate))
            {
                LogUtil.Logger.Info("Both displayStartDate and displayEndDate are null/empty");
                return new DisplayDateResult(EvaluationResult.Pass, ReasonType.DisplayDateNotSpecified);
            }

            if (string.IsNullOrEmpty(displayStartDate))
            {
                LogUtil.Logger.Warn("displayStartDate is null/empty");
                return new DisplayDateResult(EvaluationResult.Fail, ReasonType.InvalidDisplayStartDate, "displayStartDate is null/empty");
            }

            if (string.IsNullOrEmpty(displayEndDate))
            {
                LogUtil.Logger.Warn("displayEndDate is null/empty");
                return new DisplayDateResult(EvaluationResult.Fail, ReasonType.InvalidDisplayEndDate, "displayEndDate is null/empty");
            }

            try
            {
                // The time is read once so the comparison and the failure text use the same
                // instant.
                var currentTime = DateTime.Now;
                // ParseExact rejects other layouts such as "2024-05-10" by throwing a
                // FormatException, which the catch turns into Fail with Unknown.
                var parsedStartDate = DateTime.ParseExact(displayStartDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                var parsedEndDate = DateTime.ParseExact(displayEndDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);

                // Dates parse to midnight, so the end day is included up to the next midnight. Example: end
                // "05/10/2024" passes until 05/11/2024 00:00:00 local time.
                if (currentTime >= parsedStartDate && currentTime < parsedEndDate.AddDays(1))
                {
                    return new DisplayDateResult(EvaluationResult.Pass, ReasonType.TimeInDisplayRange);
                }
                else
                {
                    LogUtil.Logger.Info("Current time is not in display date range. displayStartDate: " + displayStartDate + ", displayEndDate: " + displayEndDate);
                    // currentTime is concatenated through DateTime.ToString, so its text follows
                    // the current culture, unlike the invariant parsing above.
                    return new DisplayDateResult(EvaluationResult.Fail, ReasonType.TimeNotInDisplayRange,
                        "Current time is not in display date range." +
                        "current time:" + currentTime +
                        " displayStartDate: " + displayStartDate +
                        ", displayEndDate: " + displayEndDate);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while Evaluate DisplayDate. ErrMsg: " + ex.Message);
                return new DisplayDateResult(EvaluationResult.Fail, ReasonType.Unknown);
            }
        }

        public enum ReasonType
        {
            Unknown,
            DisplayDateNotSpecified,
            InvalidDisplayStartDate,
            InvalidDisplayEndDate,
            TimeInDisplayRange,
            TimeNotInDisplayRange,
        }

        /// <summary>
        /// Same shape as the category result, with its own ReasonType; ExtraInfo defaults to empty.
        /// </summary>
        public struct DisplayDateResult
        {
            public DisplayDateResult(EvaluationResult result, ReasonType reason, string extraInfo = "")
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
