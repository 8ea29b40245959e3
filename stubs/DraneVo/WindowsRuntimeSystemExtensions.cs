// Stand-in for the Windows Runtime type System.WindowsRuntimeSystemExtensions (Windows only), used by 028_DraneVo.
// AsAsyncOperation and AsTask between Task and IAsyncOperation, and awaiting an IAsyncOperation.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        private sealed class TaskOperation<T> : IAsyncOperation<T>
        {
            private readonly Task<T> _task;

            public TaskOperation(Task<T> task) { _task = task; }

            public Task<T> AsTask() => _task;
        }

        public static IAsyncOperation<T> AsAsyncOperation<T>(this Task<T> task) => new TaskOperation<T>(task);

        public static Task<T> AsTask<T>(this Task<T> task) => task;

        public static TaskAwaiter<T> GetAwaiter<T>(this IAsyncOperation<T> operation) => operation.AsTask().GetAwaiter();
    }
}
