namespace Rendavan.Engine
{
    /// <summary>
    /// Reports the detect-install progress after a reboot: percent done, and whether the caller
    /// should pass it on.
    /// </summary>
    public delegate void detectInstallProgressDelegate(int percent, bool isReport);
}
