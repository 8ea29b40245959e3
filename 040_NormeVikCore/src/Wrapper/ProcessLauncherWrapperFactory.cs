/*
 * Returns a new ProcessLauncherWrapper on each call; each one owns its own launcher and must be
 * disposed.
 */
using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Wrapper
{
    public class ProcessLauncherWrapperFactory : IProcessLauncherWrapperFactory
    {
        public IProcessLauncherWrapper Create()
        {
            return new ProcessLauncherWrapper();
        }
    }
}
