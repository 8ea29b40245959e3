namespace McAfeeSdkApi
{
    public enum HRESULT
    {
        S_OK = 0,//Success
        S_FALSE = 1,//Success but false
        E_NOINTERFACE = unchecked((int)0x80004002),
        E_NOTIMPL = unchecked((int)0x80004001),//Not Support
        E_FAIL = unchecked((int)0x80004005),//InterFace Function failed
        E_UNEXPECTED = unchecked((int)0x8000FFFF),
        ERROR_INVALID_STAGED_SIGNATURE = 0x3D04,
        ERROR_IPSEC_IKE_INVALID_SIGNATURE = 0x3602
    };
}
