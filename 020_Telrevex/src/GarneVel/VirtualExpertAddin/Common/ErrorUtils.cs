/*
 * Interprets integer result codes by sign, where zero or above means success and a negative value
 * names a failure, and turns codes into user-facing messages. The int extension methods classify a
 * raw code, and ToErrorCode maps it onto the ErrorCode enum. The enum's second set of names
 * aliases the first, so ToMessage, which picks text by numeric value, gives an alias the same
 * message as the name it equals.
 */
namespace GarneVel.VirtualExpertAddin.Common
{
    public static class ErrorUtils
    {
        // If the integer value is negative, it's an ErrorCode value, otherwise it's a success code
        public static ErrorCode ToErrorCode(this int value)
        {
            // A negative value is cast without a range check, so -99 becomes an ErrorCode with no
            // named member, which ToMessage reports as an unknown error.
            if (value < 0)
            {
                return (ErrorCode)value;
            }
            else
            {
                // Every non-negative value, such as 5, collapses to Success, so the original
                // positive value is lost.
                return ErrorCode.Success;
            }
        }

        /// <summary>
        /// For any int exactly one of IsSuccess and IsError is true, matching the sign split in
        /// ToErrorCode.
        /// </summary>
        public static bool IsSuccess(this int value)
        {
            return value >= 0;
        }

        public static bool IsError(this int value)
        {
            return value < 0;
        }

        public static string ToMessage(this ErrorCode errorCode)
        {
            // Cases match on numeric value, so an alias such as PinRuleError (-6) returns the
            // PinFormatNotAllowed text.
            switch (errorCode)
            {
                case ErrorCode.Success:
                    return "Success";
                case ErrorCode.EditRescueRegistryFailed:
                    return "Edit Rescue registry failed";
                case ErrorCode.InvalidPinLength:
                    return "The entered PIN has an invalid length";
                case ErrorCode.PinFormatNotAllowed:
                    return "The entered PIN format is not allowed";
                case ErrorCode.SecureCheckFailed:
                    return "The SecureCheck failed";
                case ErrorCode.StartProcessFailed:
                    return "Failed to start the process";
                case ErrorCode.UserCancelled:
                    return "The action was cancelled by the user";
                case ErrorCode.NoActiveSession:
                    return "There is no active session";
                case ErrorCode.NonEvritraDevice:
                    return "This is not a Evritra device";
                case ErrorCode.VPPAuthFailure:
                    return "VPP authentication failed";
                case ErrorCode.DownloadRescueFailed:
                    return "Download Rescue failed";
                case ErrorCode.InvalidPin:
                    return "The entered PIN is invalid";
                case ErrorCode.InvalidUriFormat:
                    return "Invalid uri format";
                case ErrorCode.StorageError:
                    return "Failed to store data";
                case ErrorCode.InvalidToken:
                    return "Invalid wust token";
                case ErrorCode.UserSessionNotActive:
                    return "User session is not active";
                case ErrorCode.SettingKeyNotFound:
                    return "Setting key not found";
                // Reached by Unknown (-1), UnknownCommand (-2), their aliases, and any negative
                // value with no named member.
                default:
                    return "An unknown error occurred";
            }
        }
    }

    /// <summary>
    /// Zero is the only success value and each failure is a distinct negative number; no member is
    /// positive.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        Unknown = -1,
        UnknownCommand = -2,
        UserCancelled = -3,
        EditRescueRegistryFailed = -4,
        InvalidPinLength = -5,
        PinFormatNotAllowed = -6,
        SecureCheckFailed = -7,
        StartProcessFailed = -8,
        NoActiveSession = -9,
        NonEvritraDevice = -10,
        VPPAuthFailure = -11,
        DownloadRescueFailed = -12,
        InvalidPin = -13,
        InvalidUriFormat = -14,
        StorageError = -15,
        InvalidToken = -16,
        UserSessionNotActive = -17,
        SettingKeyNotFound = -18,
        // The remote-desktop wrapper (039) names the same codes its own way.
        WrapperSuccess = Success,
        WrapperException = Unknown,
        FunctionNameError = UnknownCommand,
        OperationCancelled = UserCancelled,
        RescueRegistryException = EditRescueRegistryFailed,
        PinLengthError = InvalidPinLength,
        PinRuleError = PinFormatNotAllowed,
        UntrustedRescueApplication = SecureCheckFailed,
        FailedStartRescueProcess = StartProcessFailed,
        RescueProcessNotExist = NoActiveSession,
        FailedDownloadRescue = DownloadRescueFailed,
        RemoteDownloadRescueFailed = DownloadRescueFailed
    }
}
