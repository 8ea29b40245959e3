namespace SecurityCenter
{
    /// <summary>
    /// Security Center provider kinds that a product list can be initialized for.
    /// </summary>
    public enum WSC_SECURITY_PROVIDER
    {
        WSC_SECURITY_PROVIDER_FIREWALL = 0x1,
        WSC_SECURITY_PROVIDER_ANTIVIRUS = 0x4
    }
}
