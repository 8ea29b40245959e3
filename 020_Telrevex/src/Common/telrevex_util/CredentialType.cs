/*
 * Credential kinds numbered from 1; MaximumEx is Maximum plus 1000, which is 1007.
 */
using System.Security;

namespace Common.telrevex_util
{
    public enum CredentialType
    {
        Generic = 1,
        DomainPassword = 2,
        DomainCertificate = 3,
        DomainVisiblePassword = 4,
        GenericCertificate = 5,
        DomainExtended = 6,
        Maximum = 7,
        MaximumEx = Maximum + 1000
    }
}
