namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// One named value of a container.
    /// </summary>
    public interface IContainerValue
    {
        /// <summary>
        /// The value as an integer; null when it is not one.
        /// </summary>
        int? GetValueAsInt();
    }
}
