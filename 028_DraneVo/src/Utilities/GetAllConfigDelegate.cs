/*
 * Async Windows Runtime operation that yields all configuration as one untyped object.
 */
using Windows.Foundation;

namespace DraneVo.Utilities
{
    public delegate IAsyncOperation<object> GetAllConfigDelegate();
}
