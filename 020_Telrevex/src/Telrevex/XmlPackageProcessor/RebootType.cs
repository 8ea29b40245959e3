/*
 * Reboot behaviours with many aliases: a name assigned another member shares its value, so Forced,
 * FORCE_REBOOT, FORCERESTART and EXTERNAL all equal RebootForced (1), and INTERNAL equals
 * NoRebootRequired. Delayed (6), Manual, Suspend and NOTSET (9) are distinct, and the firmware
 * values jump to 15 through 17.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum RebootType
    {
        NoRebootRequired = 0,
        RebootForced = 1,
        Reserved = 2,
        RebootRequested = 3,
        PowerOffForced = 4,
        RebootDelayed = 5,
        NoReboot = NoRebootRequired,
        Forced = RebootForced,
        FORCE_REBOOT = RebootForced,
        FORCERESTART = RebootForced,
        REBOOT_REQUIRED = RebootRequested,
        MaybeReboot = RebootRequested,
        Shutdown = PowerOffForced,
        DelayedForced = RebootDelayed,
        DelayForced = RebootDelayed,
        REBOOT_DELAYED = RebootDelayed,
        Delayed = 6,
        Manual = 7,
        Suspend = 8,
        NOTSET = 9,
        INTERNAL = NoRebootRequired,
        SHELL = RebootRequested,
        REBOOT_SHELL = RebootDelayed,
        EXTERNAL = RebootForced,
        SHUTDOWN_SHELL = PowerOffForced,
        REBOOT_FIRMWARE_1_1 = 15,
        REBOOT_FIRMWARE_THEN_REBOOT_OS_1_2 = 16,
        REBOOT_UNMANAGED_1_3 = 17
    }
}
