using GenericMessagingAddin.Model;
using GenericMessagingAddin.Utilities;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class AssociatedAppEvaluationAgent
    {
        /// <summary>
        /// A message naming an app (AUMID or package family name) passes only when that app is
        /// installed; a message naming none passes.
        /// </summary>
        public static AssociatedAppResult Evaluate(Message message)
        {
            if (string.IsNullOrWhiteSpace(message.AppUserModelId) && string.IsNullOrWhiteSpace(message.PackageFamilyName))
            {
                return new AssociatedAppResult(EvaluationResult.Pass, ReasonType.NoAssociatedApp);
            }

            if (!AssociatedAppManager.GetInstance().IsAssociatedAppInstalled(message.AppUserModelId, message.PackageFamilyName))
            {
                return new AssociatedAppResult(EvaluationResult.Fail, ReasonType.AssociatedAppNotInstalled);
            }

            return new AssociatedAppResult(EvaluationResult.Pass, ReasonType.AssociatedAppInstalled);
        }

        public class AssociatedAppResult
        {
            public AssociatedAppResult(EvaluationResult result, ReasonType reason)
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
            NoAssociatedApp,
            AssociatedAppInstalled,
            AssociatedAppNotInstalled,
        }
    }
}
