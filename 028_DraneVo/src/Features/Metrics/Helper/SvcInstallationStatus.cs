/*
 * Stages and outcomes of a service install or upgrade, starting at zero.
 */
namespace DraneVo.Features.Metrics.Helper
{
    public enum SvcInstallationStatus
    {
        StartInstall = 0,
        StartUpgrade,
        Success,
        Fail
    }
}
