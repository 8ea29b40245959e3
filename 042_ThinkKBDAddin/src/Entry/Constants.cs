/*
 * Shared read-only settings: two named event identifiers, two timeout integers, a dialog assembly
 * file name, and per-application arrays of registry subkey paths.
 */
namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// Fields are static readonly rather than const, so callers read the values from this class at
    /// run time instead of having them compiled into their own code.
    /// </summary>
    public class Constants
    {
        //base utility constant
        public static readonly string EventNameFnLock = @"FnLock_38B75D20-C133-4368-8860-51AD2F0F9C69";
        public static readonly string EventNameEPrivacy = @"EPrivacyChanged_28282CBD-1BC4-4E7F-A5BD-A9B59B570EDE";

        //Timeout setting for DLL event
        public static readonly int SystemChangeTimeOut = 30;
        public static readonly int SystemChangeWaitEventTimeOut = 60000;

        //VOIP selecting app dialog
        public static readonly string AppSelectDialogAssembyName = "appseldlg.dll";

        //Registry install path
        public static readonly string[] RegInstallPath_Skype = { "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall\\\\{90160000-012D-0000-1000-0000000FF1CE}",
                                                        "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\App Paths\\\\Lync.exe" };
        /// <summary>
        /// Like the Skype array, holds two subkey paths: an Uninstall entry and an App Paths entry
        /// for the executable.
        /// </summary>
        public static readonly string[] RegInstallPath_Teams = { "Software\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall\\\\Teams",
                                                        "Software\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\App Paths\\\\ms-teams.exe" };
    }
    
}
