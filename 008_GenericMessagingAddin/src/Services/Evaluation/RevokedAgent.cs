using System;
using System.Collections.Generic;
using System.Linq;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class RevokedAgent
    {
        /// <summary>
        /// Fails a message whose id stands in the configuration's revoked list.
        /// </summary>
        public static RevokedResult Evaluate(Guid messageId, IEnumerable<string> revokedItemList)
        {
            if (revokedItemList != null && revokedItemList.Any(x => Guid.TryParse(x?.Trim(), out Guid id) && id == messageId))
            {
                return new RevokedResult(EvaluationResult.Fail, ReasonType.Revoked);
            }

            return new RevokedResult(EvaluationResult.Pass, ReasonType.Unknown);
        }

        public class RevokedResult
        {
            public RevokedResult(EvaluationResult result, ReasonType reason)
            {
                OverallResult = result;
                Reason = reason;
            }

            public EvaluationResult OverallResult { get; }
            public ReasonType Reason { get; }
        }

        public enum ReasonType
        {
            Unknown,
            Revoked,
        }
    }
}
