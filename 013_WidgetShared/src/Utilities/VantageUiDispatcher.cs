using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Runs actions on the thread of a window: the widget's main form, whose thread the web view's
    /// host objects must be called on.
    /// </summary>
    public class VantageUiDispatcher : IVantageUiDispatcher
    {
        private readonly Control _control;

        public VantageUiDispatcher(Control control)
        {
            _control = control;
        }

        /// <summary>
        /// Queues the action on the window's thread and completes when it has run; before the
        /// window has a handle there is no queue, and the action runs on the caller's thread.
        /// </summary>
        public Task RunAsync(UiDispatcherAction action)
        {
            var done = new TaskCompletionSource<bool>();
            MethodInvoker body = () =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch(Exception e)
                {
                    done.SetException(e);
                }
            };

            if(_control.IsHandleCreated)
            {
                _control.BeginInvoke(body);
            }
            else
            {
                body();
            }

            return done.Task;
        }

        /// <summary>
        /// Runs the action on the window's thread and waits for it; cleanupAction runs after it
        /// on the caller's thread, even when the action throws.
        /// </summary>
        public void Run(UiDispatcherAction action, Action cleanupAction = null)
        {
            try
            {
                if(_control.InvokeRequired)
                {
                    _control.Invoke((MethodInvoker)(() => action()));
                }
                else
                {
                    action();
                }
            }
            finally
            {
                cleanupAction?.Invoke();
            }
        }
    }
}
