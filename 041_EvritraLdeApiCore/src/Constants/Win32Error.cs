namespace Evritra.LdeApi.Core.Constants
{
    /// <summary>
    /// Win32 error codes, stored as decimal ints.
    /// </summary>
    public static class Win32Error
    {
        /// <summary>
        /// The operation was canceled by the user.
        /// </summary>
        public const int AccessDenied = 1223; /* 0x000004C7 */
    }
}
