// Stand-in for the Windows Runtime type Windows.Foundation.IAsyncOperation<T> (Windows only), used by 028_DraneVo.
// Wraps a Task; awaited through WindowsRuntimeSystemExtensions.
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
    }
}
