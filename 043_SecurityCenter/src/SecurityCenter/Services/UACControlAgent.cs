/*
 * Launches UserAccountControlSettings.exe from the system folder without arguments, through the
 * base System32 branch.
 */
namespace SecurityCenter.Services
{
    class UACControlAgent : LaunchSupportedApplication
    {
        public UACControlAgent()
        {
            isSystem32App = true;
            exeFileName = "UserAccountControlSettings.exe";
            launchParam = ""; ;
        }
    }
}
