/*
 * Declares one check returning whether the current user is an administrator.
 */
namespace NormeVik.Engine.Interfaces
{
    public interface IPrivilegeVerificationService
    {
        bool IsUserAdministrator();
    }
}
