namespace Common.Model
{
    // The older numbering of ErrorCode (from 1000, without MissingEventName) is left out: the enum
    // built is the newer one in ErrorCode.cs, which the responders use; the descriptions below
    // serve it.
#if ERRORCODE_V1
    /// <summary>
    /// Codes after Success start at 1000 and count up implicitly, so inserting a member in the
    /// middle renumbers every later code a caller may already depend on.
    /// </summary>
    enum ErrorCode
    {
        Success = 0,

        InvalidFormatWarn = 1000,

        InvalidFormatError,

        InvalidAppKey,

        CollectionDisabled,
        
        DbError,

        InternalError,

        ExceedLengthRang,

        InvalidJson,

        InvalidFullPackage,

        MissingAppKey,

        MissingAppName,

        MissingSid,

        NotInWhiteList,

        NotFound
    }
#endif

    internal static class ErrorDescription
    {
        /// <summary>
        /// Maps each code to the text returned to callers; a code added to the enum without a case
        /// here falls through to "Info not set".
        /// </summary>
        public static string ToDescription(this ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.Success:
                    return "Success";
                // The only non-success code reported as a warning rather than a denial.
                case ErrorCode.InvalidFormatWarn:
                    return "Warn, Missing some information in the payload";
                case ErrorCode.InvalidFormatError:
                    return "Deny, Missing critical information in the payload";
                case ErrorCode.InvalidAppKey:
                    return "Deny, Invalid app key";
                case ErrorCode.CollectionDisabled:
                    return "Deny, Metric collection is disabled";
                case ErrorCode.DbError:
                    return "Error, Unknown error happen with DB";
                case ErrorCode.InternalError:
                    return "Deny, Internal error";
                case ErrorCode.ExceedLengthRang:
                    return "Deny, Payload maybe null or too long";
                case ErrorCode.InvalidJson:
                    return "Deny, Parameter is invalid Json";
                case ErrorCode.InvalidFullPackage:
                    return "Deny, Parameter don't meet fullPackage require; AppInfo, DeviceInfo, UserInfo and eData properties can not be omit";
                case ErrorCode.MissingAppKey:
                    return "Deny, Missing App key";
                case ErrorCode.MissingAppName:
                    return "Deny, Missing AppName";
                case ErrorCode.MissingSid:
                    return "Deny, Missing User ID";
                case ErrorCode.MissingEventName:
                    return "Deny, Missing event name";
                case ErrorCode.NotInWhiteList:
                    return "Deny, AppKey or AppName not in whitelist";
                case ErrorCode.NotFound:
                    return "Not found";
                default:
                    return "Info not set";
            }
        }
    }
}
