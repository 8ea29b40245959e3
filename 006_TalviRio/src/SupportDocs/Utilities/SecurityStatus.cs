/*
 * Three states; NotFound is 0, so an unset status reads as NotFound.
 */
namespace TalviRio.SupportDocs.Utilities
{
    public enum SecurityStatus
    {
        NotFound = 0,
        Unsecure = 1,
        Secure = 2,
    }
}
