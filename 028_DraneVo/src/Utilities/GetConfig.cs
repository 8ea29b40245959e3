/*
 * Async Windows Runtime lookup returning a string for a given key.
 */
using Windows.Foundation;

namespace DraneVo.Utilities
{
    public delegate IAsyncOperation<string> GetConfig(string key);
}
