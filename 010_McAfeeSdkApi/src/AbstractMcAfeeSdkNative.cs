/*
 * Declares the operations each platform binding to the native SDK must supply: registering and
 * unregistering an app id, starting and stopping the service, returning status or capability XML
 * through ref strings, opening a context, launching buy, and checking the SDK file hash.
 */
namespace McAfeeSdkApi
{
    abstract class AbstractMcAfeeSdkNative
    {
        public abstract HRESULT RegisterMcAfeeService(string appId);

        public abstract HRESULT InitializeService();

        public abstract HRESULT UnInitializeService();

        public abstract HRESULT UnRegisterMcAfeeService(string appId);

        public abstract HRESULT GetMcAfeeProtectionStatusPhase2(ref string strResult);

        public abstract HRESULT GetMcAfeeProtectionStatusPhase1(ref string strResult);

        public abstract HRESULT OpenWSSInContextCall(string contextParam);

        public abstract HRESULT LaunchMcAfeeBuyCall();

        public abstract HRESULT CapabilityCheckCall(ref string strResult);

        public abstract bool CheckIfSdkHashCorrect();
    }
}
