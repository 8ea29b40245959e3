namespace SmartDisplayAddin.ContractHandlers
{
    /// <summary>
    /// The order given to the smart antenna monitor: "0" stops it, "1" starts it.
    /// </summary>
    public enum SaOnotoringOrder
    {
        Stop = 0,
        Start = 1
    }
}
