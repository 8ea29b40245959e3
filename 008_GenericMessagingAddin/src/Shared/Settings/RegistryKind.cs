namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// Who reads a value written by the add-in: UI_Only values are read by the UI alone, the
    /// service does not check them.
    /// </summary>
    public enum RegistryKind
    {
        Default,
        UI_Only
    }
}
