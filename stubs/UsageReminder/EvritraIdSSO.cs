// Stand-in for the Evritra ID single sign-on client (Evritra.Account.SSO), a Windows-only library
// that asks the Evritra ID app's token broker whether the user is signed in; used by
// 056_UsageReminder's EvritraIDLoginAgent. No broker exists here, so every answer says the broker
// could not be reached.
using Evritra.Account.SSO.Response;

namespace Evritra.Account.SSO
{
    public class EvritraIdSSO
    {
        private readonly string _appId;

        public EvritraIdSSO(string appId)
        {
            _appId = appId;
        }

        public CheckTokenResponse TokenExists()
        {
            return new CheckTokenResponse
            {
                success = false,
                tokenExists = false,
                status = "BrokerNotAvailable: no Evritra ID token broker for app " + _appId
            };
        }
    }
}
