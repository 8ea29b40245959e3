namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// User authorization control status of the request
    /// </summary>
    public enum UacStatus
    {
        /// <summary>
        /// Request does not require an elevated process, User authorization not required
        /// </summary>
        NotRequired,
        /// <summary>
        /// User has accepted the request
        /// </summary>
        AcceptedByUser,
        /// <summary>
        /// User has denied the request
        /// </summary>
        DeniedByUser,
        // The callers' names for the same statuses
        NA = NotRequired,
        Allowed = AcceptedByUser,
        Denied = DeniedByUser
    }
}
