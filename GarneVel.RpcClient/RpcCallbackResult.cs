namespace GarneVel.RpcCommon
{
    /// <summary>
    /// What a callback of a running request tells the client: go on or stop.
    /// </summary>
    public enum RpcCallbackResult
    {
        Continue,
        Cancel
    }
}
