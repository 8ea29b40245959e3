namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Whether a file carries a valid signature of Evritra. The callers name the good result
    /// Trusted, Success, Ok or SignedByEvritra, and a missing file FileNotFound or NotFound.
    /// Trusted is 0, as a caller compares the number.
    /// </summary>
    public enum TrustStatus
    {
        Trusted,
        TRUSTED = Trusted,
        Success = Trusted,
        SUCCESS = Trusted,
        TrustStatusSuccess = Trusted,
        SignedByEvritra = Trusted,
        Ok = Trusted,
        ValidBaseline = Trusted,
        NotTrusted,
        NotSigned = NotTrusted,
        FileNotFound,
        NotFound = FileNotFound,
        Unknown
    }
}
