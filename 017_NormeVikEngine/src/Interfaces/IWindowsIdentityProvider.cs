/*
 * Declares one method returning the current user's SID as a string.
 */
namespace NormeVik.Engine.Interfaces
{
    public interface IWindowsIdentityProvider
    {
        string GetCurrentUserSid();
    }
}
