/*
 * Holds one combined evaluation outcome: the overall result, a reason, an optional description and
 * extra detail, all fixed at construction with empty-string defaults; ToString joins all four into
 * one labeled line.
 */
namespace GenericMessagingAddin.Services.Evaluation
{
    public class MergedEvalResult
    {
        public MergedEvalResult(EvaluationResult overall, ReasonType reason, string reasonDescription = "", string extraInfo = "")
        {
            OverallResult = overall;
            Reason = reason;
            ReasonDescription = reasonDescription;
            ExtraInfo = extraInfo;
        }

        public EvaluationResult OverallResult { get; }
        public ReasonType Reason { get; }
        public string ReasonDescription { get; }
        public string ExtraInfo { get; }

        public override string ToString()
        {
            return "OverallResult: " + OverallResult.ToString() + ", Reason: " + Reason.ToString() + ", ReasonDescription: " + ReasonDescription + ", ExtraInfo: " + ExtraInfo;
        }
    }
}
