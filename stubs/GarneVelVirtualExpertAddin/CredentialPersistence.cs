// Stand-in for Meziantou.Framework.Win32.CredentialPersistence (Meziantou.Framework.Win32.CredentialManager is
// served only for net10+, not net48): how long the Windows Credential Manager keeps a credential.
namespace Meziantou.Framework.Win32
{
    public enum CredentialPersistence
    {
        Session = 1,
        LocalMachine = 2,
        Enterprise = 3
    }
}
