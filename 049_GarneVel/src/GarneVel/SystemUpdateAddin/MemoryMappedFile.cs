namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Names of the memory-mapped files the add-in signals.
    /// </summary>
    public static class MemoryMappedFile
    {
        /// <summary>
        /// Tells the app that the running update session has ended.
        /// </summary>
        public const string MMFILE_TERM1UPDATE = @"Global\EvritraSystemUpdateTerm1Update";
    }
}
