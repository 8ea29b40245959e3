/*
 * Opens and closes a connection to one share path.
 */
namespace Telrevex.UNC_Authenticator
{
    public interface IUncAuthenticator
    {
        void Connect(string share);
        void Disconnect();
    }
}
