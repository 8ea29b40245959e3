namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Whether a file carries a valid signature that Windows trusts.
    /// </summary>
    public enum TrustStatus
    {
        Unknown,
        Trusted,
        TRUSTED = Trusted,
        NotTrusted
    }
}
