namespace SmartNoiseCancelledAddin
{
    /// <summary>
    /// Values that the noise-cancelling plug-in puts in its JSON answers ("ability", "error_code",
    /// and the *_mode fields).
    /// </summary>
    public static class ConstantUtil
    {
        public enum Ability
        {
            NotSupported = 0,
            Supported = 1
        }

        public enum ErrorCode
        {
            NoError = 0
        }

        public enum Status
        {
            Disable = 0,
            Enable = 1
        }
    }
}
