/*
 * Creates a launcher; the result is IDisposable, so its holder should dispose it.
 */
namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessLauncherWrapperFactory
    {
        IProcessLauncherWrapper Create();
    }
}
