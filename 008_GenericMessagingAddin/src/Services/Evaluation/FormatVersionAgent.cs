/*
 * Rejects messages whose format version is newer than the supported 1.2.1, comparing both as
 * System.Version values; a missing or unparseable version fails as FormatVersionMissing, and equal
 * or older versions pass.
 */
using System;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class FormatVersionAgent
    {
        public static FormatVersionResult Evaluate(string formatVersion)
        {
            // The supported version is parsed on every call, and the Incompatible branch below
            // only runs if this literal fails to parse.
            var currentFormatVersion = "1.2.1";
            Version currentVersion;
            if (!Version.TryParse(currentFormatVersion, out currentVersion))
            {
                return new FormatVersionResult(EvaluationResult.Fail, ReasonType.Incompatible, "Invalid supported format version: " + currentFormatVersion);
            }

            Version messageVersion;
            if (!Version.TryParse(formatVersion, out messageVersion))
            {
                return new FormatVersionResult(EvaluationResult.Fail, ReasonType.FormatVersionMissing, "");
            }

            if (messageVersion > currentVersion)
            {
                return new FormatVersionResult(EvaluationResult.Fail, ReasonType.Incompatible, "message format: " + messageVersion.ToString() + ", support format: " + currentVersion.ToString());
            }

            return new FormatVersionResult(EvaluationResult.Pass, ReasonType.Unknown);
        }

        /// <summary>
        /// Unlike the struct results of the other agents, this result is a class.
        /// </summary>
        public class FormatVersionResult
        {
            public FormatVersionResult(EvaluationResult result, ReasonType reason, string extraInfo = "")
            {
                OverallResult = result;
                Reason = reason;
                ExtraInfo = extraInfo;
            }

            public EvaluationResult OverallResult { get; }
            public ReasonType Reason { get; }
            public string ExtraInfo { get; }
        }

        public enum ReasonType
        {
            Unknown,
            Incompatible,
            FormatVersionMissing,
        }
    }
}
