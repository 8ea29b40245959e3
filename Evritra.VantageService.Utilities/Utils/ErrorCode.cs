namespace Evritra.VantageService.Utilities.Utils
{
    /// <summary>
    /// The error code of a response that succeeded.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0
    }
}
