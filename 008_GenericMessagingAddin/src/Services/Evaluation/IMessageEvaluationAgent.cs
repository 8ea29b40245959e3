/*
 * Types and the contract for message evaluation. EvaluteActionType is a flags enum that chooses
 * whether rules, category or both are checked. EvaluateMessageAsync returns a MergedEvalResult for
 * a message. ReasonType lists the named outcomes, and EvaluationResult gives coarse results with
 * explicit values.
 */
using GenericMessagingAddin.Model;
using System;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Evaluation
{
    [Flags]
    public enum EvaluteActionType
    {
        None      = 0x00,
        OnlyRules = 0x01,
        OnlyCategory = 0x02,
        /// <summary>
        /// All is 0x01 | 0x02 = 0x03, so it includes both checks; EvaluateMessageAsync uses it as
        /// the default actionType.
        /// </summary>
        All = OnlyRules | OnlyCategory,
    }

    public enum EvaluationResult
    {
        Unknown  = 0,
        Pass     = 1,
        Fail     = 2,
        NotSupported = 3,
    }

    public interface IMessageEvaluationAgent
    {
        Task<MergedEvalResult> EvaluateMessageAsync(Message message, bool requestRequired, EvaluteActionType actionType = EvaluteActionType.All);
    }

    public enum ReasonType
    {
        MissingData,
        Revoked,
        Pass,
        Error,
        RequestRequired,
        IncompatibleFormatVersion,
        DisplayDate,
        Rules,
        AssociatedApp,
        Category,
        AudienceTest,
        Duplicate,
        NotFound,
        EnqueueFailed,
        NotLatest,
        OOBEQuietPeriod
    }

}
