// Stand-in for the answer type of the Evritra ID single sign-on client (Evritra.Account.SSO),
// a Windows-only library; used by 056_UsageReminder's EvritraIDLoginAgent.
namespace Evritra.Account.SSO.Response
{
    public class CheckTokenResponse
    {
        public bool success { get; set; }

        public bool tokenExists { get; set; }

        public string status { get; set; }
    }
}
