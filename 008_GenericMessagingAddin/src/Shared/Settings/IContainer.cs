namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// A settings container (a registry key) holding named values.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Null when no value has that name.
        /// </summary>
        IContainerValue GetValue(string name);

        void SetValue(string name, int value, RegistryKind kind);
    }
}
