/*
 * Result codes for base utility calls. FAILED is 0, so SUCCESS is 1.
 */
namespace ThinkKBDAddin.Entry
{
    public enum BaseUtilErrorCode
    {
        FAILED = 0,
        SUCCESS,
        DLL_NOT_FOUND,
        DLL_EXCEPTION,
        REGISTRY_PATH_NOT_FOUND,
        DLL_METHOD_NOT_FOUND
    }
}
