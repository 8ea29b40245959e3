namespace Evritra.Modern.Contracts.Keyboard
{
    /// <summary>
    /// ErrorSuccess is the other spelling of Success (0); both print as "Success".
    /// </summary>
    public enum ErrorCodeType
    {
        ErrorSuccess = 0,
        Success = ErrorSuccess,
        NoCapability,
        GeneralFailure
    }
}
