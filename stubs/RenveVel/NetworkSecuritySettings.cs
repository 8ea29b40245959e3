// Stand-in for the Windows Runtime class Windows.Networking.Connectivity.NetworkSecuritySettings,
// which exists only on Windows; used by 048_RenveVel to read a connection profile's security.
// A profile of this machine's own interfaces carries no Wi-Fi security: None, None.
namespace Windows.Networking.Connectivity
{
    public sealed class NetworkSecuritySettings
    {
        internal NetworkSecuritySettings(NetworkAuthenticationType authenticationType, NetworkEncryptionType encryptionType)
        {
            NetworkAuthenticationType = authenticationType;
            NetworkEncryptionType = encryptionType;
        }

        public NetworkAuthenticationType NetworkAuthenticationType { get; }

        public NetworkEncryptionType NetworkEncryptionType { get; }
    }
}
