namespace Evritra.VantageService.Utilities.Contract
{
    /// <summary>
    /// The kind of a response, by every name the add-ins give it; the host prints each response
    /// whatever its kind.
    /// </summary>
    public enum ResponseType
    {
        None,
        ACTION,
        ASYNC,
        Async,
        COMPLETED,
        Call,
        Completed,
        EnumEvent,
        Error,
        Final,
        FinalResponse,
        Finished,
        IN,
        Immediate,
        InProgrerss,
        Invalid,
        JSON,
        Json,
        Last,
        Normal,
        Notification,
        Once,
        OneTime,
        Payload,
        Progress,
        RESPONSE,
        Regular,
        Response,
        Result,
        Revert,
        Run,
        SDK,
        Single,
        SingleResponse,
        Standalone,
        Success,
        SyncData,
        Synchronous,
        Terminal,
        UNARY,
        Void,
        complete,
        progress,
        ASYNC_FINISHED,
        SDK_ERROR,
        ResponseJsonPayload,
        IN_PROGRESS
    }
}
