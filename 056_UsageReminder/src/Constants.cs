/*
 * Holds the fixed identifiers for the reminder feature: registry roots and key names that the
 * registry agents join into paths, toast message ids, content ids, date patterns, counts and file
 * locations. Members declared with => recompute their paths on every access, static readonly
 * fields are computed once when the class is first used, and const ids are compiled into every
 * place that reads them. The same package family name appears in several strings, so a change to
 * it must be repeated in each.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace UsageReminder
{
    public class Constants
    {
        /// <summary>
        /// Has the Windows AppUserModelID form: package family name, then "!", then the application
        /// id from the package manifest.
        /// </summary>
        public static readonly string AppUserModelID = "E046963F.EvritraCompanion_k1h2ywk1493x8!App";
        public static readonly string EvritraIDAppUserModelID = "EvritraCorporation.EvritraID_4642shxvsv8s2!App";
        public static readonly string RegistryLastAppLaunchDate = "LastAppLaunchDate";
        /// <summary>
        /// Both roots sit under HKEY_CURRENT_USER, so agent data is per user; each registry agent
        /// pairs a path from AddinRegistryRoot with one from RegistryRoot.
        /// </summary>
        public static readonly string RegistryRoot = @"HKEY_CURRENT_USER\SOFTWARE\Evritra\ImController\PluginData";
        public static readonly string AddinRegistryRoot = @"HKEY_CURRENT_USER\SOFTWARE\Evritra\VantageService\AddinData";
        /// <summary>
        /// These three names are middle path sections in every registry agent, so renaming one
        /// moves where all of them read and write.
        /// </summary>
        public static readonly string EvritraCompanionAppPlugin = "EvritraCompanionAppPlugin";
        public static readonly string TalviRio = "TalviRio";
        public static readonly string UsageReminder = "UsageReminder";
        public static readonly string EvritraTitle = "Evritra Companion";
        public static readonly int InactiveThrosholdFrequency = 15;
        public static readonly int FirstMessageFrequency = 3;
        /// <summary>
        /// Machine-wide policy key; EvritraADRegistrySubKey holds the same path without the hive
        /// prefix, so the two must change together.
        /// </summary>
        public static readonly string ADRegistryRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";
        /// <summary>
        /// Custom .NET pattern with a four-digit year and a 24-hour clock; the unquoted T is not a
        /// specifier and is written literally, and there is no fractional second or UTC offset, so
        /// parsed values carry no time zone.
        /// </summary>
        public static readonly string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        public static readonly string IsFirstTimeLaunched = "IsFirstTimeLaunched";
        public static readonly string IsMsCiRequiredKey = "System.IsMsCiRequired";
        public static readonly string iBaseUsername = "YOUR_IBASE_USERNAME";
        public static readonly string iBasePassword = "YOUR_IBASE_PASSWORD";

        public static readonly int WarrantyMessageFrequency = 30;
        public static readonly string WarrantyExpirationDate = "WarrantyExpirationDate";
        /// <summary>
        /// Date only, with no time part.
        /// </summary>
        public static readonly string WarrantyDateFormat = "yyyy-MM-dd";
        public static readonly string WarrantyFeatureId = "A191BF9F-60BE-4843-B4BA-441DD0AEB12E";
        public static readonly string IsWarrantyExpirationNotified = "IsWarrantyExpirationNotified";
        public static readonly string WarrantyNotification = "Warranty";
        public static readonly string WarrantyLastDisplayInterval = "LastDisplayInterval";
        /// <summary>
        /// Like the other TalviRio.Notifications. members, a dotted name rather than a
        /// backslash-separated path.
        /// </summary>
        public static readonly string WarrantyIntervalsKey = @"TalviRio.Notifications.Warranty.Intervals";
        public static readonly string WarrantyLastDisplayDate = "LastDisplayDate";
        public static readonly string DisplayCount = "DisplayCount";
        public static readonly string isWarrantyExtended = "isWarrantyExtended";
        public static readonly string WarrantyCheckNotSupported = "WarrantyCheckNotSupported";

        public static readonly string DeviceRefreshPreloadDate = "System.Os.Preload.DateTime";
        public static readonly int DeviceRefreshAge = 24;
        public static readonly string IsDeviceRefreshNotified = "IsDeviceRefreshNotified";
        public static readonly string DeviceRefreshFeatureId = "349B8C6E-6AE4-4FF3-B8A0-25D398E75AAE";
        /// <summary>
        /// Repeats the DateTimeFormat pattern as a separate string; changing one leaves the other
        /// as it is.
        /// </summary>
        public static readonly string DeviceRefreshDateFormat = "yyyy-MM-ddTHH:mm:ss";
        public static readonly string DeviceRefresh = "DeviceRefresh";
        /// <summary>
        /// CompendiumArticleNotification and ToastedArticles are the last two path sections used by
        /// CompendiumNotificationRegistryAgent.
        /// </summary>
        public static readonly string CompendiumArticleNotification = "CompendiumArticleNotification";
        public static readonly string ToastedArticles = "ToastedArticles";
        public static readonly string WhatsNewFeatureId = "4A2BD08F-15C4-49CA-BB7D-B0F18F4F7815";
        public static readonly string LastNotifiedArticle = "LastNotifiedArticle";
        public static readonly string CompendiumArticleNotifiedDate = "CompendiumArticleNotifiedDate";
        public static readonly string CompendiumArticleCategory = "485a04fb-238a-4a4e-9a7e-12722837bd71";
        public static readonly string CompendiumPublisherId = "6fc6d6b3-7eee-4903-8af8-bde35ad27ae5";
        public static readonly string EvritraExclusiveBlogId = "f78773e6-eb9c-49cb-981f-cd730ff537ff";
        public static readonly string ArticleContentTypeId = "fd048895-a3f0-421d-a66c-c74b8ba3dff3";
        public static readonly string LocalizedArticleContentTypeId = "9e975e74-dbc3-47ef-a0dc-27371d5cc9c2";
        public static readonly string CategoryMetadataContentTypeId = "33074362-5e65-43c5-a947-2fc0bcbb1f9b";
        public static readonly string DeviceSpecificContentCategoryId = "2c90ea54-07c2-4c42-87b6-8d3f38356664";
        /// <summary>
        /// The relative part has no leading backslash; Path.Combine returns a rooted second
        /// argument on its own and would drop the LocalApplicationData folder.
        /// </summary>
        public static string AppState => @Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\AppState.xml");
        public static string AppLocalState => @Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState");
        /// <summary>
        /// Expands %PROGRAMDATA% on every access; GetMachineInformation in the ID and sweepstakes
        /// agents reads this file and returns null when it is absent.
        /// </summary>
        public static string MachineInformation => @Path.Combine(Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%"), @"Evritra\ImController\shared\MachineInformation.xml");
        public static string EvritraAuthenticationDllPath => @Path.Combine(Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%"), @"Evritra\ImController\Plugins\EvritraAuthenticationPlugin\x86\EvritraAuthenticationPlugin.dll");
        public static readonly bool UseNativeLanguageSupport = true;
        public static readonly string EnglishLanguageId = "c2a05033-70c1-4bbb-bc73-a516db53d6e8";
        public static readonly string FrenchLanguageId = "7239215f-0a36-4bad-b894-9b151b0a9ecd";
        public static readonly string GermanLanguageId = "fe7c2aec-a9df-4768-b186-b545bc90e209";
        public static readonly string JapaneseLanguageId = "1cf3ce38-c54f-455b-a1a1-3fc42f3975b1";
        public static readonly string RussianLanguageId = "edbcda99-e832-489e-addb-7e847015cfa7";
        public static readonly string SimplifiedChineseLanguageId = "1c02f8a4-f0a5-4b44-9119-5ca276bbd751";
        public static readonly string SpanishLanguageId = "820b2b2f-ef01-433a-8905-1e2f4189e2bf";
        public static string AppsAndTags => @Path.Combine(Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%"), @"Evritra\ImController\shared\AppsAndTags.xml");
        public static readonly string SystemPreloadSignatureTag = "System.Preload.Signature";
        public static readonly string DeviceRefreshMessageId = "3D1C4258-F7EA-4385-BF46-6B9A365E013E";
        public static readonly string CheckWhatsNewMessageId = "5D21065F-4221-40FF-8EA2-657E6CD30762";
        public static readonly string TryHardwareScanMessageId = "1467202B-7C66-45A4-9853-A5B1B01BF50E";
        public static readonly string WarrantyMessageId = "2811030D-6782-40EA-8D39-D5CD18C60304";
        public static readonly string CompendiumArticleMessageId = "A1C29C5C-286E-49FC-BDD4-353C9A921574";
        public static readonly string CheckForSystemUpdatesMessageId = "C3D6EF49-7E24-46DB-9B4B-48B81542E54C";
        public static readonly string CheckArticlesMessageId = "C320F310-C60B-4652-BFD7-0AE134B222EC";
        public static readonly string EvritraSweepstakesStartOfMonthMessageId = "59A24351-540A-4DB9-9280-97B19A50D163";
        public static readonly string EvritraSweepstakesEndOfMonthMessageId = "25B83BDD-DC8C-46B9-AE8D-D280FB38E0FC";
        public static readonly string EvritraIDMessageId = "D6903A75-1E0D-4B19-B71A-AFCEBC9B6000";
        public static readonly string Connect2MessageId = "6E2235CA-9314-4048-B892-ACFA8B9A8762";
        public static readonly string EvritraSweepstakesStartOfMonth = "EvritraSweepstakesStartOfMonth";
        public static readonly string EvritraSweepstakesEndOfMonth = "EvritraSweepstakesEndOfMonth";
        public static readonly string EvritraSweepstakesStartofMonthNotifiedDate = "EvritraSweepstakesStartofMonthNotifiedDate";
        public static readonly string EvritraComanionAppPlugInFirstRunDate = "EvritraComanionAppPlugInFirstRunDate";
        public static readonly string EvritraSweepstakesEndofMonthNotifiedDate = "EvritraSweepstakesEndofMonthNotifiedDate";
        public static readonly string EvritraSweepstakes = "EvritraSweepstakes";
        public static readonly string EvritraSweepstakesFeatureId = "8A6263C0-490C-4AE6-9456-8BBD81379787";
        public static readonly string CompanionPackageName = @"E046963F.EvritraCompanion";
        public static readonly string EvritraIDPackageName = @"EvritraCorporation.EvritraID";
        /// <summary>
        /// Contains a space and is used as a registry key name by EvritraIDRegistryAgent.
        /// </summary>
        public static readonly string EvritraID = "Evritra ID";
        public static readonly string EvritraIDNotifiedDate = "EvritraIDNotifiedDate";
        public static readonly string EvritraIDFirstTimeNotifiedDate = "EvritraIDFirstTimeNotifiedDate";
        public static readonly string EvritraIDNotificationCount = "EvritraIDNotificationCount";
        public static readonly string EvritraIDNotificationSetting = "TalviRio.Notifications.EvritraID.IsEnabled";
        public static readonly string EvritraSweepstakesNotificationSetting = "TalviRio.Notifications.Sweepstakes.IsEnabled";
        public static readonly string EvritraIDLoginMessageID = "D8DA65F0-2496-4754-9A43-C9946035522A";
        /// <summary>
        /// Last path section of EvritraIDLoginRegistryAgent.
        /// </summary>
        public static readonly string GarneVel = "GarneVel";
        public static readonly string EvritraIDFeatureID = "E0DF659E-02A6-417C-8B39-DB116529BFDD";
        public static readonly string EvritraADRegistrySubKey = @"SOFTWARE\Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static readonly string GarneVelAppID = "YOUR_APP_ID";
        public static readonly string EvritraIDLoginValue = "EvritraIDLoginValue";
        /// <summary>
        /// A static readonly field, so unlike the neighbouring =&gt; properties it is fixed at the
        /// first use of Constants and ignores later changes to the environment.
        /// </summary>
        public static readonly string VantageLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\Logs");
        public static string EvritraIDAppLocalState => @Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\EvritraCorporation.EvritraID_4642shxvsv8s2\LocalState");
        /// <summary>
        /// Built from the EvritraIDAppLocalState property during type initialization; since that is
        /// a property and not a field, initializer order has no effect on it.
        /// </summary>
        public static readonly string EvritraIDUserSettingspath = Path.Combine(EvritraIDAppLocalState, @"EvritraID_User_Settings.xml");
        /// <summary>
        /// Declared const, so these ids can serve as switch case labels; code in other assemblies
        /// keeps the value it was compiled with.
        /// </summary>
        public const string PrivacyCalculateScoreMessageID = "D971231A-2525-45DB-8372-5A2AFFD024E3";
        public const string PrivacyTakingControlMessageID = "DF7DC35F-32E6-4CCD-8962-8DB854A76EF2";
        public const string PrivacyPasswordMessageID = "29E9679E-5147-46FD-9C45-A7A52ECCAC34";
        public const string PrivacyTrackingToolMessageID = "97501F0D-DE1C-4274-B518-E8D745C193C9";
        public const string PrivacyBreachAccountMessageID = "863A8C52-30EB-4BEA-8B40-5DBCD354FDFA";
        public static readonly string Privacy = "Privacy";
        public const string VantageToolbarOnlineMessageId = "B5E6ED0C-3AE8-4435-B6F1-596F946450B6";
        public const string VantageToolbarOfflineMessageId = "529387D9-83A2-418E-90A7-3FBBF6E0A12D";
        public const string VantageToolbarNewOsMessageId = "7CC4E9F6-3753-5150-969D-242F57861FE6";
        /// <summary>
        /// Relative with no root, unlike AppLocalState, so a base folder must be combined in front
        /// before it names a file.
        /// </summary>
        public static readonly string PrivacyScanFile = @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\widget_data";
        public static readonly string PrivacyCalculateNotifiedDate = "PrivacyCalculateNotifiedDate";
        public static readonly string PrivacyTakingControlNotifiedDate = "PrivacyTakingControlNotifiedDate";
        public static readonly string PrivacyBreachAccountNotifiedDate = "PrivacyBreachAccountNotifiedDate";
        public static readonly string PrivacyTrackingToolNotifiedDate = "PrivacyTrackingToolNotifiedDate";
        public static readonly string PrivacyPasswordNotifiedDate = "PrivacyPasswordNotifiedDate";
        public static readonly string PrivacyCalculateReminderLaterCount = "PrivacyCalculateReminderLaterCount";
        public static readonly string PrivacyBreachReminderLaterCount = "PrivacyBreachReminderLaterCount";
        public static readonly string PrivacyTrackerReminderLaterCount = "PrivacyTrackerReminderLaterCount";
        public static readonly string PrivacyPasswordReminderLaterCount = "PrivacyPasswordReminderLaterCount";
        public static readonly string LAEAppsFolderPath = "Apps";
        public static readonly string LAEGuid = "d9c026cc-0272-4101-bdee-3bc79671842e";
        /// <summary>
        /// Holds an unexpanded %appdata% variable and must go through
        /// Environment.ExpandEnvironmentVariables before use as a file path.
        /// </summary>
        public static readonly string LAEInstallationPath = @"%appdata%\Microsoft\Windows\Start Menu\Programs\Evritra App Explorer.lnk";
        /// <summary>
        /// Backing list filled lazily by LAEStoreIDs.
        /// </summary>
        private static List<string> _laeStoreIDs = new List<string>();
        /// <summary>
        /// Adds four ids on a read that finds the list empty, then returns the same list object
        /// every time, so one caller's changes are seen by all later callers; if a caller empties
        /// it, the next read adds the four again.
        /// </summary>
        public static List<string> LAEStoreIDs
        {
            get
            {
                if (_laeStoreIDs.Count == 0)
                {
                    _laeStoreIDs.Add("defd46ddcae7ce35ae9673132f9cf2200f2f1563");
                    _laeStoreIDs.Add("48f805ed6f2dfa6c212a004a4f1ad09fa37acf90");
                    _laeStoreIDs.Add("f353c384a307a9f611a6d0298ecdeb0e28bd9654");
                    _laeStoreIDs.Add("708ade1c2c612daecc4f5f6269890037d853ab33");
                }
                return _laeStoreIDs;
            }
        }
        /// <summary>
        /// Resolves under the 32-bit Program Files folder on every access.
        /// </summary>
        public static string Connect2Path => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Evritra\Connect2\Connect2.exe");

        //Alexa toaster registry entries
        public static readonly string OOBEPlugInVersionRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin";
        /// <summary>
        /// These targeting settings share the TalviRio.Notifications. prefix with the warranty
        /// interval setting.
        /// </summary>
        public static readonly string AlexaTargedDrivers = "TalviRio.Notifications.AlexaTargetedDrivers";
        public static readonly string AlexaTargetedSystems = "TalviRio.Notifications.AlexaTargetedSystems";
        public static readonly string AlexaTargetedLanguages = "TalviRio.Notifications.AlexaTargetedLanguages";
        public static readonly string AlexaTargetedCountries = "TalviRio.Notifications.AlexaTargetedCountries";
        public static readonly string AlexaTargetedBIOS = "TalviRio.Notifications.AlexaTargetedBIOS";
        public static readonly string AlexaMessageFrequency = "TalviRio.Notifications.AlexaMessageFrequency";
        public static readonly string AlexaSupportedOSVersion = "TalviRio.Notifications.AlexaSupportedOSVersion";
        /// <summary>
        /// Last path section of AlexaRegistryAgent.
        /// </summary>
        public static readonly string AlexaRegistryKey = "Alexa";
        public static readonly string AlexaLastToastedDate = "AlexaLastToastedDate";
        public static readonly string AlexaToastMessageGapInDays = "TalviRio.Notifications.AlexaToastMessageGapInDays";
        public static readonly string AlexaMessageGuid = "B0E90A9D-0DE0-4011-BFAF-2FE6EB7B998D";
        public static readonly string AlexaMessageGuid_GB = "542356F9-1B96-45F6-89D7-D6A0AB7232E1";
        public static readonly string AlexaNotification = "AlexaNotification";

        public static readonly string PredefinedApps = "TalviRio.PredefinedApps";
        public static readonly string Survey = "Survey";
    }
}
