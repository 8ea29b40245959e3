/*
 * Numbers three launch targets from 1, so zero, the default, names none.
 */
namespace SecurityCenter.Services
{
    internal enum ApplicationToLaunch
    {
        QuickSetting = 1,
        UACControl,
        BitLockerControl
    }
}
