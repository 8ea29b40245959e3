/*
 * Disposable handle to a launched process that can block until it exits.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessWrapper : IDisposable
    {
        void WaitForExit();
    }
}
