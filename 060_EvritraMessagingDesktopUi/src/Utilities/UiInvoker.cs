/*
 * Runs actions on the UI thread. RegisterUiThread must first run on that thread to capture its
 * dispatcher. InvokeOnUi then runs an action inline when called on that thread, and queues it
 * otherwise.
 */
using System;
using System.Windows.Threading;

namespace Evritra.Messaging.Desktop.Ui.Utilities
{
    public static class UiInvoker
    {
        private static Dispatcher UiThreadDispatcher { get; set; }

        public static void RegisterUiThread()
        {
            UiThreadDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void InvokeOnUi(Action action)
        {
            if (action == null)
            {
                return;
            }
            AssertDispatcher();

            if (UiThreadDispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Queued without waiting, so the calling thread carries on before the action runs.
            UiThreadDispatcher.BeginInvoke(action);
        }

        private static void AssertDispatcher()
        {
            if (UiThreadDispatcher == null)
            {
                throw new InvalidOperationException("UI Thread not registered");
            }
        }
    }
}
