
namespace Evritra.Modern.Contracts.Keyboard
{
    /// <summary>
    /// A setting's error, sent by its name ("Success", "NoCapability"...); Success is 0.
    /// </summary>
    public enum ErrorCodeType
    {
        Success,
        NoCapability,
        GeneralFailure
    }
}
