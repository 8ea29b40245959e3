namespace GenericMessagingAddin.Services.Evaluation
{
    public static class RequestRequiredAgent
    {
        /// <summary>
        /// A message passes when its RequestRequired flag ("true"/"false", any case) matches how
        /// it arrived: requested by a caller (Queue/Trigger) or found by the add-in itself.
        /// </summary>
        public static RequestRequiredResult Evaluate(string requestRequired, bool isRequestRequired)
        {
            if (!bool.TryParse(requestRequired, out bool messageRequestRequired))
            {
                return new RequestRequiredResult(EvaluationResult.Fail, ReasonType.RequestRequiredMissing);
            }

            if (messageRequestRequired != isRequestRequired)
            {
                return new RequestRequiredResult(EvaluationResult.Fail, messageRequestRequired ? ReasonType.NotRequested : ReasonType.NotRequestable);
            }

            return new RequestRequiredResult(EvaluationResult.Pass, ReasonType.Unknown);
        }

        public class RequestRequiredResult
        {
            public RequestRequiredResult(EvaluationResult result, ReasonType reason)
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
            RequestRequiredMissing,
            NotRequested,
            NotRequestable,
        }
    }
}
