/*
 * Encodes service status as values 0 to 9: two plain conditions, then initialize and register
 * outcomes, each three failures followed by success.
 */
namespace SecurityCenter.Services
{
    public enum McAfeeServiceStatusEnum
    {
        SdkNotTrusted = 0,
        SvcNotInstalled,
        InitFailForSdkNotTrusted,
        InitFailForSvcNotInstalled,
        InitFailForInternalError,
        InitializeSuccess,
        RegisterFailForSdkNotTrusted,
        RegisterFailForSvcNotInstalled,
        RegisterFailForInternalError,
        RegisterSuccess
    }
}
