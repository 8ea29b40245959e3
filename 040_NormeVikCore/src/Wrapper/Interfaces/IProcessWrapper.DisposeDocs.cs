/*
 * Wraps a started process, allowing a blocking wait for exit and disposal.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessWrapper: IDisposable
    {
        void WaitForExit();
    }
}
