namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// The kind of a registry value to write; the REG_ names are the callers' other spelling.
    /// </summary>
    public enum RegistryValueType
    {
        String,
        REG_SZ = String,
        DWord,
        REG_DWORD = DWord
    }
}
