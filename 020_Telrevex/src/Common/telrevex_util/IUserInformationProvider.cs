/*
 * Supplies a UserInformation object through a replaceable interface.
 */
namespace Common.telrevex_util
{
    public interface IUserInformationProvider
    {
        UserInformation GetUserInformation();
    }
}
