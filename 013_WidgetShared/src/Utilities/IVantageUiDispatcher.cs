/*
 * Dispatcher contract for a parameterless action, run as an awaitable Task or with optional
 * cleanup.
 */
using System;
using System.Threading.Tasks;

namespace WidgetShared.Utilities
{
    public delegate void UiDispatcherAction();

    public interface IVantageUiDispatcher
    {
        Task RunAsync(UiDispatcherAction action);

        void Run(UiDispatcherAction action, Action cleanupAction = null);
    }
}
