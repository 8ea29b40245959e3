/*
 * Parameterless callback types for system resume and suspend notifications.
 */
namespace GarneVel.SystemUpdateAddin
{
    public delegate void OnSystemResumeDelegate();

    public delegate void OnSystemSuspendDelegate();
}
