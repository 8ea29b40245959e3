namespace Contracts.RequestType.Handlers
{
    /// <summary>
    /// Error codes that the contract handlers put in a response; Success is 0 as in every other
    /// response of the service.
    /// </summary>
    public enum WCFErrorCode
    {
        Success = 0,
        General_Error_InvalidPayload = 400,
        General_Error_SeviceNotSupported = 501
    }
}
