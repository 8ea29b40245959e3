namespace Common.Model
{
    /// <summary>
    /// Error code for API result.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// request params invalid, items (the ignored items) in the request will be ignored, and inform caller to pass valid params. 
        /// </summary>
        InvalidFormatWarn = 1,

        /// <summary>
        /// request params has errors, inform caller to pass valid params. 
        /// </summary>
        InvalidFormatError = 2,

        /// <summary>
        /// invalid appKey
        /// </summary>
        InvalidAppKey = 3,

        /// <summary>
        /// telemetry feature is disabled by user
        /// </summary>
        CollectionDisabled = 4,

        /// <summary>
        /// fail to save the request to database
        /// </summary>
        DbError = 5,

        /// <summary>
        /// other internal problem of telemetry
        /// </summary>
        InternalError = 6,

        /// <summary>
        /// the input data exceeds length range
        /// </summary>
        ExceedLengthRang = 7,

        /// <summary>
        /// the input data is invalid json
        /// </summary>
        InvalidJson = 8,

        /// <summary>
        /// the input data is not full package format
        /// </summary>
        InvalidFullPackage = 9,

        /// <summary>
        /// Missing app key
        /// </summary>
        MissingAppKey = 10,

        /// <summary>
        /// Missing app name
        /// </summary>
        MissingAppName = 11,

        /// <summary>
        /// Missing sid
        /// </summary>
        MissingSid = 12,

        /// <summary>
        /// Missing event name
        /// </summary>
        MissingEventName = 13,

        /// <summary>
        /// Is not in white list
        /// </summary>
        NotInWhiteList = 14,

        /// <summary>
        /// ResourceNotFound
        /// </summary>
        NotFound = 404,
    }
}
