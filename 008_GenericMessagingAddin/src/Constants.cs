/*
 * Holds shared constant values for the addin: date and span format strings, template and
 * notification enums, fully qualified window type names, download locations, registry key paths
 * and placement names. Only AddinVersion computes anything, reading the executing assembly's
 * version lazily and caching it.
 */
using System;
using System.Reflection;
using GenericMessagingAddin.Shared.Utilities;

namespace GenericMessagingAddin
{
    public static class Constants
    { 
        /// <summary>
        /// The addin.xml Addin name
        /// </summary>
        public const string AddinName = "GenericMessagingAddin";

        /// <summary>
        /// The T is not a format specifier, so it is copied literally; the high-precision variant
        /// adds ffff, four fractional digits of a second.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        public const string DateTimeFormatHighPrecision = "yyyy-MM-ddTHH:mm:ss.ffff";
        /// <summary>
        /// Colons are escaped because custom TimeSpan formats need them escaped to print them; a
        /// span of 1 day, 2 hours, 3 minutes, 4 seconds formats as 1:2:03:04.
        /// </summary>
        public const string TimespanFormat = @"d\:h\:mm\:ss";

        public const string DisplayDateFormat = @"MM/dd/yyyy";

        // Template Constants
        public enum DesktopTemplateType { SLRecsVariation1 = 0, SLRecsVariation2 = 1, Generic = 2 };

        public enum WebAppNotificationMessageType { All, OnlyText, OnlyImage };

        public enum SearchNotificationMessageType {All, OnlyText, OnlyImage, WindowsToastMessage }

        public enum WebAppNotificationCenterEvent { New, Update, OutOfDate }

        /// <summary>
        /// These strings equal the names of the first two DesktopTemplateType members, whose values
        /// are fixed at 0 and 1.
        /// </summary>
        public const string SLRecsTemplate1 = "SLRecsVariation1";
        public const string SLRecsTemplate2 = "SLRecsVariation2";

        public static readonly string WindowType = "Evritra.Messaging.Desktop.Ui.View.Windows.MessageDisplayWindow";

        public static readonly string SLRecsTwoPageWindow = "Evritra.Messaging.Desktop.Ui.View.Windows.SLRecsTwoPageWindow";

        public static readonly string SLRecsOnePageWindow = "Evritra.Messaging.Desktop.Ui.View.Windows.SLRecsWindow1";

        public const string CONFIGTEMPFILENAME = "config.xml";

        public const string CONFIGDOWNLOADURL = "https://filedownload.example/enm/sift/msgs/config-3.4.xml";

        public const string CONFIGDOWNLOADURLSlave = "https://filedownload.example/enm/sift/msgs/config-3.4-slave.xml";

        /// <summary>
        /// Ends with a slash so a message file name can be appended directly.
        /// </summary>
        public const string MESSAGEDOWNLOADURL = "https://filedownload.example/enm/sift/msgs/";

        public static string VantageSvcRegistryKey = @"HKEY_CURRENT_USER\Software\Evritra\VantageService";

        public static string AddinRegistryKey = @"HKEY_CURRENT_USER\Software\Evritra\VantageService\AddinData";
        public static string MessagingRegistryKey = @"HKEY_CURRENT_USER\Software\Evritra\VantageService\AddinData\GenericMessagingAddin";

        /// <summary>
        /// Unlike the keys above, this path has no hive prefix, so it names a subkey rather than a
        /// full key.
        /// </summary>
        public static string UserTagsRegistryKey = @"Software\Evritra\VantageService\UserTags";

        public const string VantageAppID = "APP_ID_PLACEHOLDER";

        public const string Desktop = "Desktop";

        public const string SystemActionCenter = "SystemActionCenter";

        public const string VantageMessageCenter = "VantageMessageCenter";

        private static string _cachedAddinVersion = null;

        public static string AddinVersion 
        {
            get 
            {
                if (_cachedAddinVersion == null)
                {
                    _cachedAddinVersion = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();
                }
                // When no version is found the cache stays null, so the lookup repeats on the next
                // read and the fallback is returned each time.
                return _cachedAddinVersion ?? "0.0.0.0";
            }
        }
    }
}
