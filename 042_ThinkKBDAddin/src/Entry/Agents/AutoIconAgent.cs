/*
 * Declares enumerations for function-key methods, app and security kinds, app selection and
 * keyboard types, all without explicit values.
 */
namespace ThinkKBDAddin.Entry.Agents
{
    internal enum FNMethod
    {
        FNPrimaryKey,
        FNStickKey,
        FNLock,
        /// <summary>
        /// None is last, so it equals 3 and a default FNMethod is FNPrimaryKey.
        /// </summary>
        None
    }
    public enum AppType
    {
        Desktop,
        UAP,
        None
    }
    public enum SecurtityType
    {
        None,
        DigitalSignature,
        TrustedInstaller,
        Others,
        UAP,
        UserConsent
    }
    public enum SelectApplicationMethod
    {
        Applications,
        Files
    }
    public enum KeyboardType
    {
        CS16,
        Retro,
        Other
    }
}
