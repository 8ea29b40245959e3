/*
 * Creates a new process launcher on each call; the caller owns and disposes it.
 */
namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessLauncherWrapperFactory
    {
        IProcessLauncherWrapper Create();
    }
}
