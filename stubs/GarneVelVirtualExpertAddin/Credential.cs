// Stand-in for Meziantou.Framework.Win32.Credential (Meziantou.Framework.Win32.CredentialManager is served
// only for net10+, not net48): one generic credential read back from the Windows Credential Manager.
namespace Meziantou.Framework.Win32
{
    public sealed class Credential
    {
        public string ApplicationName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public CredentialPersistence Persistence { get; set; }
    }
}
