namespace NormeVik.Core.Enums
{
    /// <summary>
    /// Ordered by version; the order matters if versions are compared.
    /// </summary>
    public enum HandlerVersion
    {
        V1,
        V2,
        V3,
        V4
    }
}
