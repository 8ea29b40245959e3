using System;

namespace Evritra.VantageService.Utilities
{
    /// <summary>
    /// Runs an action when disposed, so that a using block ends with it whatever happens inside.
    /// </summary>
    public sealed class DisposeAction : IDisposable
    {
        private Action _action;

        public DisposeAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action?.Invoke();
            _action = null;
        }
    }
}
