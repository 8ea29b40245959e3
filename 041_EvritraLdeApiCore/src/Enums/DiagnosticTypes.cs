namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents diagnotic test types
    /// </summary>
    public enum DiagnosticTypes
    {
        /// <summary>
        /// Unknown (not specified) diagnostic type
        /// </summary>
        Unknown,
        /// <summary>
        /// Quick test diagnostic type
        /// </summary>
        QuickTest,
        /// <summary>
        /// Extended test diagnostic type
        /// </summary>
        ExtendedTest,
        /// <summary>
        /// All diagnostic types
        /// </summary>
        All
    }
}
