namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    /// <summary>
    /// This is the current enumerated setting value. This specifies one of three states.
    /// </summary>
    public enum Preference
    {
        /// <summary>
        /// Default value, so an omitted setting reads as NotSet.
        /// </summary>
        NotSet,
        Enabled,
        Disabled,
    }
}
