namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Whether a web address's server certificate is trusted, or why not.
    /// </summary>
    public enum TrustStatusSSL
    {
        TRUSTED,
        UNTRUSTED,
        NOT_HTTPS,
        CONNECT_FAILED
    }
}
