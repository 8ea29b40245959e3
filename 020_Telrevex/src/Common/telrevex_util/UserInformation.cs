namespace Common.telrevex_util
{
    /// <summary>
    /// What IUserInformationProvider.GetUserInformation returns; nothing reads members of it yet.
    /// </summary>
    public class UserInformation
    {
    }
}
