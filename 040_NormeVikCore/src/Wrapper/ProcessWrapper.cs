/*
 * Wraps a System.Diagnostics.Process so callers can wait for it to exit and then dispose it; a
 * null process is rejected at construction.
 */
using System;
using System.Diagnostics;

using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Wrapper
{
    public class ProcessWrapper : IProcessWrapper, IDisposable
    {
        private readonly Process _process;
        private bool _disposed;

        public ProcessWrapper(Process process)
        {
            _process = process ?? throw new ArgumentNullException(nameof(process));
        }

        public void WaitForExit()
        {
            // Blocks with no timeout until the process exits.
            _process.WaitForExit();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // After the first call, further Dispose calls return immediately.
            if (_disposed) return;

            if (disposing)
            {
                _process?.Dispose();
            }

            _disposed = true;
        }
    }
}
