namespace Rendavan.GenericPackageInstaller
{
    /// <summary>
    /// An installer of one update; iReturnCode receives the installer's exit code.
    /// </summary>
    public interface IUpdateInstaller
    {
        bool InstallUpdate(ref int iReturnCode);

        int Progress { get; set; }
    }
}
