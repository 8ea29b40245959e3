namespace SmartDisplayAddin.ContractHandlers
{
    /// <summary>
    /// The error code of the smart antenna replies; they always report Succeed.
    /// </summary>
    public enum SmartAntennaResponseErrorCode
    {
        Succeed = 0
    }
}
