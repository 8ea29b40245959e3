namespace SmartDisplayAddin.ContractHandlers
{
    /// <summary>
    /// The kind of connection that GetAdpterConcetionType finds: 0 none, 1 Wi-Fi, 2 Ethernet.
    /// </summary>
    public enum ConnectionTyoe
    {
        NoInternet = 0,
        Wifi = 1,
        Ethernet = 2
    }
}
