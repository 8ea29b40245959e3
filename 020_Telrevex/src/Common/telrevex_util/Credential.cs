using System.Security;


namespace Common.telrevex_util
{
    /// <summary>
    /// A credential read from the Windows credential store. The password SecureString is owned by
    /// this object.
    /// </summary>
    public class Credential
    {
        private SecureString password;

        public Credential(
            CredentialType credentialType,
            string target,
            string userName,
            SecureString password)
        {
            TargetName = target;
            UserName = userName;
            Password = password;
            CredentialType = credentialType;
        }

        /// <summary>
        /// The finalizer disposes the password, so callers that keep it need their own copy.
        /// </summary>
        ~Credential()
        {
            Password?.Dispose();
        }

        public CredentialType CredentialType {
            get;
            private set;
        }

        public string TargetName {
            get;
            private set;
        }

        public string UserName {
            get;
            private set;
        }

        public SecureString Password
        {
            get => password;
            set
            {
                // A new value disposes the old one and takes over the new instance without copying
                // it.
                password?.Dispose();
                password = value;
            }
        }
    }
}
