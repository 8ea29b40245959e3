/*
 * Evaluates detection rules against data gathered from the machine. Each public Eval method takes
 * one or more patterns and returns true as soon as one of them matches. Most data comes from the
 * EgatherParser passed to the constructor: product codes, driver entries, PnP IDs, disk firmware,
 * OS, vendor and CPU. Other values come from WMI, the registry and EnvironmentManager. Driver
 * checks first turn the parser's date into "yyyy-mm-dd" with FormatDate. They then hand it to
 * CompareInfoByVersion or CompareInfoByLevel, which let CompareDriverDate decide before any
 * pattern is tried. The parser and the isAfterInstall flag are set only by the constructor; apart
 * from ref arguments, no method changes state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Rendavan.Gur;
using Rendavan.Util;
using Evritra.VantageService.Utilities;

namespace Rendavan.Gur
{

    /// <summary>
    /// Every public Eval method writes its inputs, the values it found and its result to
    /// LogUtil.Logger, except EvalCPU and the early returns of the HDD, vendor and CPU checks.
    /// </summary>
    public class EgatherDetectionMethods : IEgatherDetectionMethods
    {
        /// <summary>
        /// Single-element separator array for String.Split in FormatDate, which splits dates of the
        /// form M/d/yyyy.
        /// </summary>
        private static readonly char[] DATE_SEPARATOR = { Convert.ToChar("/") };
        /// <summary>
        /// Culture name used wherever IDs are lowercased with an explicit CultureInfo, so the
        /// lowercase form does not depend on the user's culture settings.
        /// </summary>
        private const string US_CULTURE = "en-US";

        /// <summary>
        /// Source of most gathered values. Only the hardware-ID driver checks in after-install mode
        /// ask EgatherManager for fresh parsers instead.
        /// </summary>
        private Rendavan.Egather.EgatherParser parser;
        /// <summary>
        /// When true, the hardware-ID driver checks match against PnP IDs from
        /// EgatherManager.EgatherAllHardwareId; when false, they query
        /// VersionUtilities.GetVersionAndDateByPnPID directly.
        /// </summary>
        private bool isAfterInstall = false;


        /// <summary>
        /// The parser is stored without a null check, so any Eval method that reads it fails if it
        /// was null.
        /// </summary>
        public EgatherDetectionMethods(Rendavan.Egather.EgatherParser parser, bool isAfterInstall = false)
        {
            this.parser = parser;
            this.isAfterInstall = isAfterInstall;

        }

        /// <summary>
        /// Builds log text only. A null array gives "null", and null elements are skipped. Every
        /// other element is quoted and followed by ", " and a newline, so {"a", null, "b"} becomes
        /// "{" + "\"a\", " + newline + "\"b\", " + newline + "}".
        /// </summary>
        private static string ArrayToString(object[] array)
        {
            if (array == null)
                return "null";
            StringBuilder builder = new StringBuilder();
            builder.Append("{");
            for (int x = 0; x < array.Length; x++)
            {
                if (array[x] != null)
                {
                    builder.Append("\"" + array[x].ToString() + "\", " + System.Environment.NewLine);
                }
            }
            builder.Append("}");

            return builder.ToString();
        }

        /// <summary>
        /// True when any requested product ID equals one of the parser's Add/Remove Programs
        /// product codes; the search stops at the first hit, and the summary is logged after the
        /// loop.
        /// </summary>
        public bool EvalAddRemovePrograms(string[] productIDs)
        {
            bool result = false;

            // Read once and shared by every per-ID check, so the parser property is not queried
            // again for each product ID.
            string[] productCodes = parser.AddRemoveProgramsProductCodes;
            for (int i = 0; i < productIDs.Length; i++)
            {
                result = EvalAddRemovePrograms(productIDs[i], productCodes);
                if (result)
                    break;
            }

            LogUtil.Logger.Info("Product IDs to search: " + ArrayToString(productIDs) + " Product codes: " + ArrayToString(productCodes));
            return result;
        }

        /// <summary>
        /// Whole-string comparison that ignores case under the invariant culture, so "{ABC}"
        /// matches "{abc}" but not "{ABC}-x". A null code list means nothing is installed and gives
        /// false.
        /// </summary>
        private bool EvalAddRemovePrograms(string productID, string[] productCodes)
        {
            bool result = false;
            if (productCodes == null)
            {
                return false;
            }
            for (int i = 0; i < productCodes.Length; i++)
            {
                result = String.Compare(productID, productCodes[i], true, CultureInfo.InvariantCulture) == 0;
                if (result)
                    break;
            }

            LogUtil.Logger.Info("Product: " + productID + " partial result: " + result);
            return result;
        }

        /// <summary>
        /// True when any level pattern matches the BIOS version. The private overload reads the
        /// BIOS version again for each pattern.
        /// </summary>
        public bool EvalBiosByLevel(string[] levelPatterns)
        {
            bool result = false;
            for (int i = 0; i < levelPatterns.Length; i++)
            {
                if (EvalBiosByLevel(levelPatterns[i]))
                {
                    result = true;
                    break;
                }
            }

            LogUtil.Logger.Info("Result-> " + result);
            return result;
        }

        /// <summary>
        /// The version is read from WMI first. Only an empty string triggers the egather fallback,
        /// and the fallback value is used only when it is non-empty; otherwise the WMI value is
        /// kept.
        /// </summary>
        private bool EvalBiosByLevel(string levelPattern)
        {
            string biosVersion = Rendavan.Util.Tools.GetBIOSVersionByWMI();
            if (biosVersion == "") // If BIOS version can't be collected by the WMI calls, then use just use parser.
            {
                String biosVer = Rendavan.Util.Tools.GetBIOSVersionByEgather();
                if (string.IsNullOrEmpty(biosVer) == false)
                {
                    LogUtil.Logger.Info("BIOS version collected by egather: " + biosVer);
                    biosVersion = biosVer;
                }
            }

            // Pattern semantics belong to LevelVersionParser.parseLevel; this method only supplies
            // the collected version string.
            bool result = LevelVersionParser.parseLevel(levelPattern, biosVersion);

            LogUtil.Logger.Info("Level pattern-> " + levelPattern + " Bios: " + biosVersion + "Partial result-> " + result);
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive string equality between each requested date and the WMI release
        /// date. No date normalisation is applied here, so the patterns must use the same text
        /// format as the WMI value.
        /// </summary>
        public bool EvalBiosDate(string[] dates)
        {
            string biosDate = Rendavan.Util.Tools.GetBIOSReleaseDateByWMI();

            bool result = false;
            for (int i = 0; i < dates.Length; i++)
            {
                if (biosDate == dates[i])
                {
                    result = true;
                    break;
                }
            }

            LogUtil.Logger.Info("Dates-> " + ArrayToString(dates) + " BiosDate-> " + biosDate + " Result: " + result);
            return result;
        }

        /// <summary>
        /// Converts the date format (between MM/d/yyyy) to the format "yyyy-mm-dd".
        /// This method is necessary to perform comparison.
        /// </summary>
        /// <param name="date">The date that should be converted.</param>
        /// <returns>A date in the  format "yyyy-mm-dd" with 2 digits per number.</returns>
        /// <exception cref="ArgumentException">If the date's format is incorrect</exception>
        private static String FormatDate(String date)
        {
            // Only '/' separates the parts. A date with dashes, or with a time still attached, has
            // too few or too many parts and is rejected below.
            String[] arr = date.Split(DATE_SEPARATOR);
            // More than ten characters, or anything other than three parts, throws
            // ArgumentException. The driver Eval methods do not catch it, so it reaches their
            // callers.
            if (date.Length > 10 || arr.Length != 3)
                throw new ArgumentException("Invalid date format: " + date);

            String m = arr[0];
            String d = arr[1];
            String y = arr[2];

            // Only one-digit month and day are padded, so "3/7/2015" gives "2015-03-07". Two-digit
            // parts pass through unchanged, and the year is never checked or padded.
            m = (m.Length == 1) ? "0" + m : m;
            d = (d.Length == 1) ? "0" + d : d;

            return y + "-" + m + "-" + d;
        }

        /// <summary>
        /// Compares dates
        /// </summary>
        /// <param name="date">first date parameter in "yyyyMMdd" format.</param>
        /// <param name="timeStampDate">second date parameter in "yyyyMMdd" format.</param>
        /// <returns>0 if dates are equal
        /// -1 if timeStampDate is prior to date
        /// 1 if timeStampDate is ahead of date</returns>
        private int CompareDriverDate(String date, String timeStampDate)
        {
            // A null date or an empty timestamp counts as 0, which the CompareInfo methods then
            // handle as a date match. A null timestamp is not caught here; it throws in the Trim
            // below, is caught, and also leaves 0.
            int result = 0;
            if (null == date || timeStampDate == string.Empty)
                result = 0;
            else
            {
                try
                {
                    // Dashes are removed from both sides, so "2015-03-07" from FormatDate and
                    // "20150307" from a rule compare as the same eight digits. Between
                    // equal-length digit strings, text order equals date order.
                    String tempXmlVal = timeStampDate.Trim().Replace("-", "");
                    String tempGetVal = date.Trim().Replace("-", "");
                    // The timestamp is the left operand. A negative result therefore means the
                    // gathered date is earlier than the required date, and a positive result means
                    // it is later.
                    result = tempXmlVal.CompareTo(tempGetVal);

                    CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                    // Detects whether the current culture's calendar is UmAlQuraCalendar by
                    // comparing its type name without the namespace, ignoring case.
                    bool isCurrentCalendarUmAlQura = culture.Calendar.ToString().Replace("System.Globalization.", "").Equals("UmAlQuraCalendar", System.StringComparison.InvariantCultureIgnoreCase);

                    //
                    // Next, handle the case of UmAlQura date (1300s and below)
                    //
                    if (result == -1)
                    {
                        // An earlier timestamp is compared again as an UmAlQura date when the
                        // current calendar is UmAlQura or the timestamp's year is below 1900. For
                        // example, "13790417" has year 1379 and qualifies. A later or equal result
                        // is never reconverted.
                        if (isCurrentCalendarUmAlQura || int.Parse(tempXmlVal.Substring(0, 4)) < 1900)
                        {
                            // The timestamp is converted to a Gregorian DateTime and formatted
                            // with the en-US culture, so the digits come out Gregorian and in the
                            // same yyyyMMdd shape as the required date.
                            String tempXmlVal_umAlQura = UmAlQuraToGregorian(tempXmlVal).ToString("yyyyMMdd", new CultureInfo(EgatherDetectionMethods.US_CULTURE));
                            LogUtil.Logger.Info(string.Format("CompareDriverDate: CurrentCulture calendar is = {0} Date provided is UmAlQura, converting {1} to {2} and comparing again with {3}", culture.Calendar, tempXmlVal, tempXmlVal_umAlQura, tempGetVal));

                            result = tempXmlVal_umAlQura.CompareTo(tempGetVal);
                            LogUtil.Logger.Info(string.Format("CompareDriverDate: UmAlQura comparison result after conversion returned: {0}", result));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any parse or conversion failure is only logged. The method then returns
                    // whatever result held before the exception: 0 if the first comparison never
                    // ran, otherwise the first comparison's value.
                    LogUtil.Logger.Error(e.Message.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Converts date passed in UmAlQura Calendar to Gregorian date.
        /// </summary>
        /// <param name="umAlQuraDate">date in UmAlQura Calendar e.g. 13790417</param>
        /// <returns>DateTime as Gregorian date</returns>
        static public DateTime UmAlQuraToGregorian(String umAlQuraDate)
        {
            // Expects at least eight characters laid out as yyyyMMdd. Shorter input, non-digits or
            // a day that does not exist in that UmAlQura month throw, and CompareDriverDate
            // catches and logs those exceptions.
            Calendar myCal = new UmAlQuraCalendar();
            // The calendar argument makes the DateTime constructor read year, month and day as
            // UmAlQura values; the resulting DateTime holds the equivalent instant.
            DateTime myUmAlQuraDate = new DateTime(int.Parse(umAlQuraDate.Substring(0, 4)), int.Parse(umAlQuraDate.Substring(4, 2)), int.Parse(umAlQuraDate.Substring(6, 2)), myCal);
            // Rebuilds the value from the calendar's own year, month and day of the same instant.
            // Callers format the returned value with a Gregorian culture to get Gregorian digits.
            return new DateTime(myCal.GetYear(myUmAlQuraDate), myCal.GetMonth(myUmAlQuraDate), myCal.GetDayOfMonth(myUmAlQuraDate), myCal);
        }

        /// <summary>
        /// Only the first driver entry whose service name matches, ignoring case, is evaluated;
        /// later entries with the same name are never looked at. With no matching entry the result
        /// is false.
        /// </summary>
        public bool EvalDriverByServiceNameByVersion(string serviceName, string versionPattern, string date)
        {
            bool result = false;

            Rendavan.Egather.EgatherParser.DriverInformation[] info = this.parser.DriverInfo;
            for (int i = 0; i < info.Length; i++)
            {
                // Case-insensitive comparison under the invariant culture, so "iaStorA" and
                // "IASTORA" are treated as the same service.
                if (string.Compare(serviceName, info[i].ServiceName, true, CultureInfo.InvariantCulture) == 0)
                {

                    // The text before the first space is taken as the M/d/yyyy or MM/dd/yyyy date
                    // part.
                    String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                    // The stored version and the normalised date go to CompareInfoByVersion, so a
                    // driver dated after the required date passes whatever its version.
                    result = CompareInfoByVersion(versionPattern, date, info[i].ServiceVersion, ff);
                    LogUtil.Logger.Info("(Service Name: " + serviceName + " version pattern: " + versionPattern + " date: " + date + ") match (Service Name: " + info[i].ServiceName + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                    break;
                }

            }


            LogUtil.Logger.Info(" result: " + result);
            return result;

        }

        /// <summary>
        /// Same lookup as EvalDriverByServiceNameByVersion, except the version is tested with a
        /// level pattern through CompareInfoByLevel.
        /// </summary>
        public bool EvalDriverByServiceNameByLevel(string serviceName, string levelPattern, string date)
        {
            bool result = false;

            Rendavan.Egather.EgatherParser.DriverInformation[] info = this.parser.DriverInfo;
            for (int i = 0; i < info.Length; i++)
            {
                if (string.Compare(serviceName, info[i].ServiceName, true, CultureInfo.InvariantCulture) == 0)
                {

                    // A ServiceDate whose first space-separated token is not M/d/yyyy makes
                    // FormatDate throw, and the exception leaves this method.
                    String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                    result = CompareInfoByLevel(levelPattern, date, info[i].ServiceVersion, ff);
                    LogUtil.Logger.Info("(Service Name: " + serviceName + " version pattern: " + levelPattern + " date: " + date + ") match (Service Name: " + info[i].ServiceName + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                    break;
                }

            }


            LogUtil.Logger.Info(" result: " + result);
            return result;

        }

        /// <summary>
        /// Matches a driver by file. The expanded path is compared with either the full DriverPath
        /// or the file name after its last backslash. If nothing matches, the path is rewritten to
        /// its 32-bit location and searched once more.
        /// </summary>
        public bool EvalDriverByFileByVersion(string file, string versionPattern, string date)
        {
            bool match = false;
            // Environment-style parts of the rule path are expanded before comparison, so the
            // comparison sees the expanded form.
            file = PathExpander.getExpandedPath(file);

            Rendavan.Egather.EgatherParser.DriverInformation[] info = this.parser.DriverInfo;
            bool result = false;

            for (int i = 0; i < info.Length; i++)
            {
                // Entries whose DriverPath contains no backslash are skipped, and they cannot
                // match even by file name.
                int index = info[i].DriverPath.Trim().LastIndexOf('\\');
                if (-1 != index)
                {
                    // For example, a rule "iastora.sys" matches an entry
                    // "C:\Windows\System32\drivers\iastora.sys" through the file-name branch. A
                    // full path rule matches through the first branch.
                    if (Telrevex.Util.StringUtilities.Compare(file.Trim(), info[i].DriverPath.Trim(), true) ||
                        Telrevex.Util.StringUtilities.Compare(file.Trim(), info[i].DriverPath.Trim().Substring(index + 1), true))
                    {
                        match = true;
                        String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                        result = CompareInfoByVersion(versionPattern, date, info[i].ServiceVersion, ff);
                        LogUtil.Logger.Info("(File: " + file + " version pattern: " + versionPattern + " date: " + date + ") match (File: " + info[i].DriverPath + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                        break;
                    }
                }
            }

            // The fallback runs only when the first pass found no entry at all. A first-pass entry
            // whose date or version failed does not trigger it.
            if (!match)
            {
                // Lowercasing here and on every prefix below makes the prefix checks insensitive
                // to case.
                file = file.ToLower();
                string convertedFile = String.Empty;
                string _x64toX86ReplacableProgramFilesValue = System.Environment.GetEnvironmentVariable("PROGRAMFILES").ToLower();
                string _x64toX86CurrentUsedProgramFilesValue = _x64toX86ReplacableProgramFilesValue + " (x86)";
                string _x64toX86ReplacableWindowsDirWithTralingSlashValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
                // Built from the system folder path by swapping "\system32" for "\syswow64", e.g.
                // "c:\windows\system32" becomes "c:\windows\syswow64".
                string _x64toX86CurrentUsedWindowsDirWithTralingSlashValue = _x64toX86ReplacableWindowsDirWithTralingSlashValue.Replace("\\system32", "\\syswow64");

                // The same four folders are also taken in 8.3 short-name form, so rules written
                // with short paths can be rewritten too.
                String _x64toX86ReplacableProgramFilesShortName = PathExpander.ConvertToShortPath(_x64toX86ReplacableProgramFilesValue).ToLower();
                String _x64toX86CurrentUsedProgramFilesShortName = PathExpander.ConvertToShortPath(_x64toX86CurrentUsedProgramFilesValue).ToLower();
                String _x64toX86ReplacableWindowsDirWithTralingSlashShortName = PathExpander.ConvertToShortPath(_x64toX86ReplacableWindowsDirWithTralingSlashValue).ToLower();
                String _x64toX86CurrentUsedWindowsDirWithTralingSlashShortName = PathExpander.ConvertToShortPath(_x64toX86CurrentUsedWindowsDirWithTralingSlashValue).ToLower();

                // At most one rewrite applies, checked in this order: Program Files long name,
                // Program Files short name, system folder long name, system folder short name.
                // Each is skipped when the path already starts with the 32-bit form, so
                // "c:\program files\x\a.sys" becomes "c:\program files (x86)\x\a.sys".
                if (file.StartsWith(_x64toX86ReplacableProgramFilesValue) && (false == file.StartsWith(_x64toX86CurrentUsedProgramFilesValue)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableProgramFilesValue, _x64toX86CurrentUsedProgramFilesValue);
                }
                else if (file.StartsWith(_x64toX86ReplacableProgramFilesShortName) && (false == file.StartsWith(_x64toX86CurrentUsedProgramFilesShortName)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableProgramFilesShortName, _x64toX86CurrentUsedProgramFilesShortName);
                }
                else if (file.StartsWith(_x64toX86ReplacableWindowsDirWithTralingSlashValue) && (false == file.StartsWith(_x64toX86CurrentUsedWindowsDirWithTralingSlashValue)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableWindowsDirWithTralingSlashValue, _x64toX86CurrentUsedWindowsDirWithTralingSlashValue);
                }
                else if (file.StartsWith(_x64toX86ReplacableWindowsDirWithTralingSlashShortName) && (false == file.StartsWith(_x64toX86CurrentUsedWindowsDirWithTralingSlashShortName)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableWindowsDirWithTralingSlashShortName, _x64toX86CurrentUsedWindowsDirWithTralingSlashShortName);
                }

                // An empty convertedFile means no prefix applied, so there is no second search and
                // the result stays false.
                if (string.Empty != convertedFile)
                {
                    for (int i = 0; i < info.Length; i++)
                    {
                        int index = info[i].DriverPath.Trim().LastIndexOf('\\');
                        if (-1 != index)
                        {
                            if (Telrevex.Util.StringUtilities.Compare(convertedFile.Trim(), info[i].DriverPath.Trim(), true) ||
                                Telrevex.Util.StringUtilities.Compare(convertedFile.Trim(), info[i].DriverPath.Trim().Substring(index + 1), true))
                            {
                                String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                                result = CompareInfoByVersion(versionPattern, date, info[i].ServiceVersion, ff);
                                LogUtil.Logger.Info("(File: " + convertedFile + " version pattern: " + versionPattern + " date: " + date + ") match (File: " + info[i].DriverPath + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                                break;
                            }
                        }
                    }
                }
            }
            LogUtil.Logger.Info(" result: " + result);
            return result;
        }

        /// <summary>
        /// Level-pattern counterpart of EvalDriverByFileByVersion. Unlike that method, it matches
        /// only the full DriverPath, so a bare file name never matches, and entries without a
        /// backslash are not skipped.
        /// </summary>
        public bool EvalDriverByFileByLevel(string file, string levelPattern, string date)
        {
            bool match = false;
            file = PathExpander.getExpandedPath(file);
            Rendavan.Egather.EgatherParser.DriverInformation[] info = this.parser.DriverInfo;

            bool result = false;
            for (int i = 0; i < info.Length; i++)
            {
                // The first entry whose full path matches decides the result, even when its date
                // or level test fails.
                if ((Telrevex.Util.StringUtilities.Compare(file.Trim(), info[i].DriverPath.Trim(), true)))
                {
                    match = true;
                    String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                    result = CompareInfoByLevel(levelPattern, date, info[i].ServiceVersion, ff);
                    LogUtil.Logger.Info("(File: " + file + " version pattern: " + levelPattern + " date: " + date + ") match (File: " + info[i].DriverPath + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                    break;
                }
            }

            // Same 32-bit path rewrite as the version variant, with the same order of prefixes and
            // the same single rewrite.
            if (!match)
            {
                file = file.ToLower();
                string convertedFile = String.Empty;
                string _x64toX86ReplacableProgramFilesValue = System.Environment.GetEnvironmentVariable("PROGRAMFILES").ToLower();
                string _x64toX86CurrentUsedProgramFilesValue = _x64toX86ReplacableProgramFilesValue + " (x86)";
                string _x64toX86ReplacableWindowsDirWithTralingSlashValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
                string _x64toX86CurrentUsedWindowsDirWithTralingSlashValue = _x64toX86ReplacableWindowsDirWithTralingSlashValue.Replace("\\system32", "\\syswow64");

                String _x64toX86ReplacableProgramFilesShortName = PathExpander.ConvertToShortPath(_x64toX86ReplacableProgramFilesValue).ToLower();
                String _x64toX86CurrentUsedProgramFilesShortName = PathExpander.ConvertToShortPath(_x64toX86CurrentUsedProgramFilesValue).ToLower();
                String _x64toX86ReplacableWindowsDirWithTralingSlashShortName = PathExpander.ConvertToShortPath(_x64toX86ReplacableWindowsDirWithTralingSlashValue).ToLower();
                String _x64toX86CurrentUsedWindowsDirWithTralingSlashShortName = PathExpander.ConvertToShortPath(_x64toX86CurrentUsedWindowsDirWithTralingSlashValue).ToLower();

                if (file.StartsWith(_x64toX86ReplacableProgramFilesValue) && (false == file.StartsWith(_x64toX86CurrentUsedProgramFilesValue)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableProgramFilesValue, _x64toX86CurrentUsedProgramFilesValue);
                }
                else if (file.StartsWith(_x64toX86ReplacableProgramFilesShortName) && (false == file.StartsWith(_x64toX86CurrentUsedProgramFilesShortName)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableProgramFilesShortName, _x64toX86CurrentUsedProgramFilesShortName);
                }
                else if (file.StartsWith(_x64toX86ReplacableWindowsDirWithTralingSlashValue) && (false == file.StartsWith(_x64toX86CurrentUsedWindowsDirWithTralingSlashValue)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableWindowsDirWithTralingSlashValue, _x64toX86CurrentUsedWindowsDirWithTralingSlashValue);
                }
                else if (file.StartsWith(_x64toX86ReplacableWindowsDirWithTralingSlashShortName) && (false == file.StartsWith(_x64toX86CurrentUsedWindowsDirWithTralingSlashShortName)))
                {
                    convertedFile = file.Replace(_x64toX86ReplacableWindowsDirWithTralingSlashShortName, _x64toX86CurrentUsedWindowsDirWithTralingSlashShortName);
                }

                if (string.Empty != convertedFile)
                {
                    for (int i = 0; i < info.Length; i++)
                    {
                        if ((Telrevex.Util.StringUtilities.Compare(convertedFile.Trim(), info[i].DriverPath.Trim(), true)))
                        {
                            String ff = FormatDate((info[i].ServiceDate).Trim().Split(' ')[0]); //filters only the date part. Rest is timestamp
                            result = CompareInfoByLevel(levelPattern, date, info[i].ServiceVersion, ff);
                            LogUtil.Logger.Info("(File: " + convertedFile + " version pattern: " + levelPattern + " date: " + date + ") match (File: " + info[i].DriverPath + " version: " + info[i].ServiceVersion + " date: " + info[i].ServiceDate + ")");

                            break;
                        }
                    }
                }
            }
            LogUtil.Logger.Info(" result: " + result);
            return result;
        }

        /// <summary>
        /// convert hex Version to decimal
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public string HexVersionConverter(string version)
        {
            // '^' splits a version into two hex parts. Each part is parsed as base 16 and written
            // back in decimal, and the '^' stays where it was.
            string versionSeperator = '^'.ToString();
            version = (version == null) ? "" : version;
            // A leading '^' marks a one-part version: "^1A" becomes "^26". Every '^' is removed
            // before parsing, so the remaining text must be pure hex.
            if (version.StartsWith(versionSeperator.ToString()))
            {
                version = version.Replace("^", "");
                version = Convert.ToInt64(version, 16).ToString();
                version = "^" + version;
            }
            else if (version.EndsWith(versionSeperator.ToString()))
            {
                // A trailing '^' is handled the same way: "1A^" becomes "26^".
                version = version.Replace("^", "");
                version = Convert.ToInt64(version, 16).ToString();
                version = version + "^";
            }
            else if (version.Contains(versionSeperator.ToString()))
            {
                // An inner '^' converts both sides separately: "2A^38BC" becomes "42^14524", since
                // 0x2A is 42 and 0x38BC is 14524. Text after the first '^' must be pure hex or
                // Convert.ToInt64 throws.
                string majorVersion = Convert.ToInt64(version.Substring(0, version.IndexOf("^")), 16).ToString();
                string minorVersion = version.Substring(version.IndexOf("^") + 1);
                minorVersion = Convert.ToInt64(minorVersion, 16).ToString();
                version = majorVersion + "^" + minorVersion;
            }
            else
            {
                // Without '^' the whole string is one hex number, so "1234" becomes "4660". Null
                // input has already become an empty string at this point.
                version = Convert.ToInt64(version, 16).ToString();
            }
            return version;
        }

        /// <summary>
        /// Date first, pattern second. A gathered date earlier than the required one fails, and a
        /// later one passes without looking at the version. Only an equal date, or a date check
        /// that yielded 0, tests the version with parseLevel, and an empty version then fails.
        /// </summary>
        public bool CompareInfoByLevel(string pattern, string date, string version, string timestampdate)
        {
            bool result = false;
            // CompareDriverDate's result is matched against the CompareResults values. A value
            // equal to none of them falls through every case and leaves false.
            switch (this.CompareDriverDate(date, timestampdate))
            {
                case (int)CompareResults.PRIOR:
                    result = false;
                    break;
                case (int)CompareResults.MATCH:
                    if (version != string.Empty)
                    {
                        result = LevelVersionParser.parseLevel(pattern, version);
                    }
                    else
                        result = false;
                    break;
                case (int)CompareResults.AHEAD:
                    result = true;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Finds the installed driver version and date for the first hardware ID that can be
        /// resolved, then judges them with CompareInfoByLevel. A null pattern is rejected with
        /// NullReferenceException before any work is done.
        /// </summary>
        public bool EvalDriverVersionByHardwareIDByLevel(string[] hardwareId, string pattern, string date, ref bool isInboxDriver, ref string matchedHardwareId)
        {
            if (pattern == null)
                throw new NullReferenceException();

            bool result = false;
            StringBuilder version = new StringBuilder(256);
            StringBuilder dateVersion = new StringBuilder(256);

            LogUtil.Logger.Info("isAfterInstall: " + isAfterInstall);
            // After install, IDs are matched against the PnP IDs of a fresh EgatherAllHardwareId
            // gather. Otherwise each ID goes straight to VersionUtilities.
            if (isAfterInstall)
            {
                String matchedPnpId = null;
                Rendavan.Egather.EgatherParser gatherer = Rendavan.Egather.EgatherManager.EgatherAllHardwareId;
                if (gatherer != null)
                {
                    String[] pnpIDs = gatherer.PnPIDs;
                    for (int i = 0; i < hardwareId.Length; i++)
                    {
                        // IDs are lowercased with the en-US culture and trimmed before matching,
                        // so case and surrounding spaces in the rule do not matter.
                        CultureInfo culInfo = new System.Globalization.CultureInfo(US_CULTURE, false);
                        String pnpId = hardwareId[i].ToLower(culInfo).Trim();
                        if (IsHardwareIdMatch(pnpId, pnpIDs, ref matchedPnpId))
                        {
                            // The matched PnP ID is appended with a trailing comma, so the
                            // caller's string grows as "id," on each successful call. The loop
                            // stops at the first matching hardware ID.
                            matchedHardwareId = matchedHardwareId + matchedPnpId + ",";
                            break;
                        }
                    }
                }


                // Without a matched PnP ID, or when the gatherer is null, no version is read and
                // the result stays false.
                if (!(String.IsNullOrEmpty(matchedPnpId)))
                {
                    Rendavan.Egather.EgatherParser parser = Rendavan.Egather.EgatherManager.EgatherOneHardwareId(matchedPnpId);
                    // A separate gather for only the matched ID supplies the device list. The
                    // comparison runs only when the lookup succeeds and returns a non-empty
                    // version.
                    if ((VersionUtilities.GetVersionAndDateByFullPnPID(matchedPnpId, parser.DeviceInformationList, version, dateVersion, ref isInboxDriver)) && (version.Length > 0))
                    {
                        String downgradedVersion = version.ToString();
                        String downgradedDate = dateVersion.ToString();
                        result = CompareInfoByLevel(pattern, date, downgradedVersion, downgradedDate);
                    }

                }
            }
            else
            {
                // The first ID for which GetVersionAndDateByPnPID succeeds decides the result,
                // even when that comparison fails. The rest are not tried.
                for (int i = 0; i < hardwareId.Length; i++)
                {
                    if (VersionUtilities.GetVersionAndDateByPnPID(hardwareId[i], version, dateVersion, ref isInboxDriver))
                    {
                        String downgradedVersion = version.ToString();
                        String downgradedDate = dateVersion.ToString();
                        result = CompareInfoByLevel(pattern, date, downgradedVersion, downgradedDate);
                        break;
                    }
                }
            }
            LogUtil.Logger.Info("HardwareId Value to Evaluate: " + String.Join(", ", hardwareId) + ", Validation xmlversion: " + pattern + ", getVersion: " + version + ", Validation xmldate: " + date + ", getdate: " + dateVersion + ", Result: " + result);

            return result;
        }

        /// <summary>
        /// Mirror of CompareInfoByLevel that tests an equal-date version with parseVersion instead
        /// of parseLevel. An earlier date fails, a later date passes and an empty version fails.
        /// </summary>
        public bool CompareInfoByVersion(string pattern, string date, string version, string timestampdate)
        {
            bool result = false;
            switch (this.CompareDriverDate(date, timestampdate))
            {
                case (int)CompareResults.PRIOR:
                    result = false;
                    break;
                case (int)CompareResults.MATCH:
                    if (version != string.Empty)
                    {
                        result = LevelVersionParser.parseVersion(pattern, version);
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case (int)CompareResults.AHEAD:
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Method to evaluated Pnp ID match. 
        /// </summary>
        /// <param name="hardwareId"></param>
        /// <param name="pnpIDs"></param>
        /// <param name="matchPnpId"></param>
        /// <returns></returns>
        private bool IsHardwareIdMatch(string hardwareId, string[] pnpIDs, ref String matchPnpId)
        {
            bool match = false;
            // An empty or null ID, or a null list, gives false and leaves matchPnpId unchanged.
            if (String.IsNullOrEmpty(hardwareId) || (null == pnpIDs))
                return false;
            bool isORColopon = false;
            Regex regexCC = null;//For ,
            // A comma means every comma-separated part must appear somewhere in the same PnP ID,
            // in any order.
            if (hardwareId.Contains(","))
            {
                isORColopon = true;
                String subStr = string.Empty;
                string[] subArry = hardwareId.Split(',');
                foreach (string arry in subArry)
                {
                    if (arry != string.Empty)
                    {
                        // Each non-empty part becomes a lookahead. "ven_8086,dev_1234" yields
                        // "(?=.*?ven_8086)(?=.*?dev_1234)", which matches only strings containing
                        // both parts. Input made only of commas builds an empty pattern, which
                        // matches every ID.
                        subStr = subStr + "(?=.*?" + arry.ToLower() + ")";
                    }
                }
                regexCC = new Regex(subStr);
            }

            CultureInfo culInfo = new System.Globalization.CultureInfo(US_CULTURE, false);
            // For IDs without a comma, the test is substring containment after lowercasing both
            // sides, so "dev_1234" matches "pci\ven_8086&dev_1234&subsys_0".
            String hardwareVal = hardwareId.ToLower(culInfo).Trim();
            // The first PnP ID that matches is returned through matchPnpId in its original case,
            // and the search stops there.
            for (int i = 0; i < pnpIDs.Length; i++)
            {
                if (isORColopon)
                {
                    if (regexCC.IsMatch(pnpIDs[i].ToLower(culInfo).Trim()))
                    {
                        matchPnpId = pnpIDs[i];
                        match = true;
                        break;
                    }
                }
                else if (pnpIDs[i].ToLower(culInfo).Trim().Contains(hardwareVal))
                {
                    matchPnpId = pnpIDs[i];
                    match = true;
                    break;
                }
            }
            return match;
        }



        /// <summary>
        /// API:- It Match Teh Version for HardwareId Based on Version
        /// </summary>
        /// <param name="hardwareId">Input HardwareId Array Collection.</param>
        /// <param name="pattern">Version xml value.</param>
        /// <param name="date">xml comapare method with date.</param>
        /// <param name="isInboxDriver">inboxdriver value -out value.</param>
        /// <param name="matchedHardwareId">matchhed hardwareid -out value</param>
        /// <returns></returns>
        public bool EvalDriverVersionByHardwareIDByVersion(string[] hardwareId, string pattern, string date, ref bool isInboxDriver, ref string matchedHardwareId)
        {
            // Version-pattern counterpart of EvalDriverVersionByHardwareIDByLevel. It also records
            // why a lookup failed, in a message appended to the final log line.
            if (pattern == null)
                throw new NullReferenceException();

            bool result = false;
            // Holds only the most recent failure message. After a later success, an earlier ID's
            // message can still appear in the log.
            string error = "";

            StringBuilder version = new StringBuilder(256);
            StringBuilder dateVersion = new StringBuilder(256);

            LogUtil.Logger.Info("isAfterInstall: " + isAfterInstall);
            if (isAfterInstall)
            {
                String matchedPnpId = null;
                Rendavan.Egather.EgatherParser gatherer = Rendavan.Egather.EgatherManager.EgatherAllHardwareId;
                if (gatherer != null)
                {
                    String[] pnpIDs = gatherer.PnPIDs;
                    for (int i = 0; i < hardwareId.Length; i++)
                    {
                        CultureInfo culInfo = new System.Globalization.CultureInfo(US_CULTURE, false);
                        String pnpId = hardwareId[i].ToLower(culInfo).Trim();
                        if (IsHardwareIdMatch(pnpId, pnpIDs, ref matchedPnpId))
                        {
                            matchedHardwareId = matchedHardwareId + matchedPnpId + ",";
                            break;
                        }
                        else
                        {
                            LogUtil.Logger.Info("HardwareId Not Found: There were no PnPID available on the machine that matched with " + pnpId + " query.");
                            // A miss does not end the loop; the next hardware ID is tried against
                            // the same gathered PnP IDs.
                            error = "It was not possible to get version and date from PnPID " + pnpId + " because it was not found on the machine.";
                        }
                    }
                }

                if (!(String.IsNullOrEmpty(matchedPnpId)))
                {
                    Rendavan.Egather.EgatherParser parser = Rendavan.Egather.EgatherManager.EgatherOneHardwareId(matchedPnpId);
                    // Unlike the level variant, a failed lookup is logged here. A successful
                    // lookup with an empty version still leaves the result false.
                    if (VersionUtilities.GetVersionAndDateByFullPnPID(matchedPnpId, parser.DeviceInformationList, version, dateVersion, ref isInboxDriver))
                    {
                        if (version.Length > 0)
                        {

                            String downgradedVersion = version.ToString();
                            String downgradedDate = dateVersion.ToString();
                            result = CompareInfoByVersion(pattern, date, downgradedVersion, downgradedDate);
                        }

                    }
                    else
                    {
                        LogUtil.Logger.Info("It can't get version and date from PnPID " + matchedPnpId);
                        error = "It can't get version and date from PnPID " + matchedPnpId;
                    }
                }
            }
            else
            {
                // Same first-success rule as the level variant. Each ID that cannot be resolved is
                // logged and replaces the error text.
                for (int i = 0; i < hardwareId.Length; i++)
                {
                    if (VersionUtilities.GetVersionAndDateByPnPID(hardwareId[i], version, dateVersion, ref isInboxDriver))
                    {
                        String downgradedVersion = version.ToString();
                        String downgradedDate = dateVersion.ToString();
                        result = CompareInfoByVersion(pattern, date, downgradedVersion, downgradedDate);
                        break;
                    }
                    else
                    {
                        LogUtil.Logger.Info("HardwareId Not Found: There were no PnPID available on the machine that matched with " + hardwareId[i] + " query.");
                        error = "It was not possible to get version and date from PnPID " + hardwareId[i] + " because it was not found on the machine.";
                    }
                }
            }

            LogUtil.Logger.Info("HardwareIds Values to Evaluate: " + String.Join(", ", hardwareId) + ", Validation xmlversion: " + pattern + ", getVersion: " + version + ", Validation xmldate: " + date + ", getdate: " + dateVersion + ", Result: " + result + " " + error);

            return result;
        }

        /// <summary>
        /// Reads firmware versions by hardware ID. The first ID whose lookup succeeds decides the
        /// result through parseVersion. A null pattern throws before any lookup.
        /// </summary>
        public bool EvalFirmwareVersionByHardwareIDsByVersion(string[] hardwareIds, string pattern, bool hexVersion)
        {
            if (pattern == null)
                throw new NullReferenceException();

            bool result = false;
            StringBuilder version = new StringBuilder(256);

            for (int i = 0; i < hardwareIds.Length; i++)
            {
                if (VersionUtilities.GetFirmwareVersionByHardwareIDs(hardwareIds[i], version))
                {
                    String downgradedVersion = version.ToString();
                    // Hex conversion happens only when the caller asks for it and the value looks
                    // like hex, so with hexVersion true "2A^38BC" becomes "42^14524" before
                    // matching. A value containing '.' is not hex and passes through unchanged.
                    downgradedVersion = IsHexVersion(downgradedVersion) && hexVersion ? HexVersionConverter(downgradedVersion) : downgradedVersion;

                    result = LevelVersionParser.parseVersion(pattern, downgradedVersion);
                    break;
                }
            }
            LogUtil.Logger.Info("Firmware HardwareIds Value to Evaluate: " + hardwareIds + ", Validation xmlversion: " + pattern + ", getVersion: " + version + ", Result: " + result);

            return result;
        }

        /// <summary>
        /// Every '^' is removed first, so "2A^38BC" is tested as "2A38BC".
        /// </summary>
        public bool IsHexVersion(string hexVersion)
        {
            hexVersion = hexVersion.Replace("^", "");//if hex value contains as "2A^38BC" then we need conver it into normal hex string
            // The anchors require the whole string to be one run of hex digits: "1A2b" is true,
            // while "1.2", "" and "1A 2B" are false. Pure decimal digits such as "1234" also count
            // as hex.
            Regex regex = new Regex(@"\A\b[0-9a-fA-F]+\b\Z");
            return regex.IsMatch(hexVersion);
        }

        /// <summary>
        /// True when any version pattern matches the embedded controller version. Each pattern is
        /// checked through the private overload, which reads the parser property again.
        /// </summary>
        public bool EvalEmbeddedControllerVersionByVersion(string[] versionPatterns)
        {
            bool result = false;
            for (int i = 0; i < versionPatterns.Length; i++)
            {
                result = EvalEmbeddedControllerVersionByVersion(versionPatterns[i]);
                if (result)
                {
                    break;
                }
            }
            LogUtil.Logger.Info("Patterns received: " + ArrayToString(versionPatterns) + "Result: " + result);
            return result;
        }

        public bool EvalEmbeddedControllerVersionByLevel(string[] levelPatterns)
        {
            bool result = false;
            for (int i = 0; i < levelPatterns.Length; i++)
            {
                result = EvalEmbeddedControllerVersionByLevel(levelPatterns[i]);
                if (result)
                {
                    break;
                }
            }
            LogUtil.Logger.Info("Patterns received: " + ArrayToString(levelPatterns) + "Result: " + result);
            return result;
        }


        /// <summary>
        /// Passes the parser's embedded controller version, as stored, to parseVersion. No null or
        /// empty check is made here.
        /// </summary>
        private bool EvalEmbeddedControllerVersionByVersion(string versionPattern)
        {
            string embeddedControllerVersion = parser.EmbededControllerVersion;

            bool result = LevelVersionParser.parseVersion(versionPattern, embeddedControllerVersion);

            LogUtil.Logger.Info("versionPattern: " + versionPattern + " embeddedController: " + embeddedControllerVersion + " result: " + result);

            return result;
        }

        /// <summary>
        /// Level-pattern counterpart of the method above, using parseLevel on the same parser
        /// value.
        /// </summary>
        private bool EvalEmbeddedControllerVersionByLevel(string levelPattern)
        {
            string embeddedControllerVersion = parser.EmbededControllerVersion;

            bool result = LevelVersionParser.parseLevel(levelPattern, embeddedControllerVersion);

            LogUtil.Logger.Info("levelPattern: " + levelPattern + " embeddedController: " + embeddedControllerVersion + " result: " + result);

            return result;
        }

        /// <summary>
        /// True when any version pattern matches the current Windows build number. The registry is
        /// read again for each pattern.
        /// </summary>
        public bool EvalWindowsBuildVersionByVersion(string[] versionPatterns)
        {
            bool result = false;
            for (int i = 0; i < versionPatterns.Length; i++)
            {
                result = EvalWindowsBuildVersionByVersion(versionPatterns[i]);
                if (result)
                {
                    break;
                }
            }
            LogUtil.Logger.Info("Patterns received: " + ArrayToString(versionPatterns) + "Result: " + result);
            return result;
        }

        public bool EvalWindowsBuildVersionByLevel(string[] levelPatterns)
        {
            bool result = false;
            for (int i = 0; i < levelPatterns.Length; i++)
            {
                result = EvalWindowsBuildVersionByLevel(levelPatterns[i]);
                if (result)
                {
                    break;
                }
            }
            LogUtil.Logger.Info("Patterns received: " + ArrayToString(levelPatterns) + "Result: " + result);
            return result;
        }


        /// <summary>
        /// Compares the build number string, such as "19045", against the version pattern.
        /// </summary>
        private bool EvalWindowsBuildVersionByVersion(string versionPattern)
        {
            string win10Build = GetCurrentWindowBuildVersion();

            bool result = LevelVersionParser.parseVersion(versionPattern, win10Build);

            LogUtil.Logger.Info("versionPattern: " + versionPattern + " Win10Build: " + win10Build + " result: " + result);

            return result;
        }

        private bool EvalWindowsBuildVersionByLevel(string levelPattern)
        {
            string win10Build = GetCurrentWindowBuildVersion();

            bool result = LevelVersionParser.parseLevel(levelPattern, win10Build);

            LogUtil.Logger.Info("levelPattern: " + levelPattern + " Win10Build: " + win10Build + " result: " + result);

            return result;
        }

        /// <summary>
        /// Reads CurrentBuildNumber as a string value under HKLM\SOFTWARE\Microsoft\Windows
        /// NT\CurrentVersion.
        /// </summary>
        private string GetCurrentWindowBuildVersion()
        {
            string currentBuildNumber = Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                  "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuildNumber");
            // A missing value gives an empty string, so the patterns are still evaluated against
            // "".
            if (null == currentBuildNumber)
                return "";
            return currentBuildNumber;
        }
        /// <summary>
        /// The loop condition stops at the first pattern that matches. An empty pattern array gives
        /// false.
        /// </summary>
        public bool EvalHDDByVersion(string model, string[] versionPatterns)
        {
            bool result = false;
            for (int i = 0; i < versionPatterns.Length && !result; i++)
            {
                result = EvalHDDByVersion(model, versionPatterns[i]);
            }
            return result;
        }

        public bool EvalHDDByLevel(string model, string[] levelPatterns)
        {
            bool result = false;
            for (int i = 0; i < levelPatterns.Length && !result; i++)
            {
                result = EvalHDDByLevel(model, levelPatterns[i]);
            }
            return result;
        }

        /// <summary>
        /// Disk models and firmware come from the parser's model-to-firmware map. An empty map
        /// returns false before anything is logged.
        /// </summary>
        public bool EvalHDDByVersion(string model, string versionPattern)
        {
            if (parser.DiskModelFirmware.Count == 0)
                return false;

            string[] hddFirmware = new String[parser.DiskModelFirmware.Count];
            string[] hddModel = new String[parser.DiskModelFirmware.Count];

            // Keys and values are copied into parallel arrays, and index i pairs a model with its
            // firmware. This relies on Keys and Values enumerating the map in the same order.
            parser.DiskModelFirmware.Keys.CopyTo(hddModel, 0);
            parser.DiskModelFirmware.Values.CopyTo(hddFirmware, 0);

            if (hddFirmware.Length == 0 || hddModel.Length == 0)
                return false;

            bool result = false;
            for (int i = 0; i < hddFirmware.Length; i++)
            {
                // Model equality is exact and case-sensitive. Only disks of that model have their
                // firmware tested, and the first passing disk ends the search.
                if (model == hddModel[i]
                    && LevelVersionParser.parseVersion(versionPattern, hddFirmware[i]))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info("model: " + model + " versionPattern: " + versionPattern + " hddModel: " + ArrayToString(hddModel)
                + " hddFirmware: " + ArrayToString(hddFirmware) + " result: " + result);
            return result;
        }

        /// <summary>
        /// Level-pattern counterpart of EvalHDDByVersion with the same pairing of models and
        /// firmware; it calls parseLevel instead of parseVersion.
        /// </summary>
        public bool EvalHDDByLevel(string model, string levelPattern)
        {
            if (parser.DiskModelFirmware.Count == 0)
                return false;

            string[] hddFirmware = new String[parser.DiskModelFirmware.Count];
            string[] hddModel = new String[parser.DiskModelFirmware.Count];

            parser.DiskModelFirmware.Keys.CopyTo(hddModel, 0);
            parser.DiskModelFirmware.Values.CopyTo(hddFirmware, 0);

            if (hddFirmware.Length == 0 || hddModel.Length == 0)
                return false;

            bool result = false;
            for (int i = 0; i < hddFirmware.Length; i++)
            {
                if (model == hddModel[i]
                    && LevelVersionParser.parseLevel(levelPattern, hddFirmware[i]))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info("model: " + model + " levelPattern: " + levelPattern + " hddModel: " + ArrayToString(hddModel)
                + " hddFirmware: " + ArrayToString(hddFirmware) + " result: " + result);
            return result;
        }
        /// <summary>
        /// Matches the parser's OS string against each pattern with parseLevel, after a small
        /// rewrite of trailing wildcards.
        /// </summary>
        public bool EvalOs(string[] oSs)
        {
            string os = parser.OS;
            bool result = false;

            for (int i = 0; i < oSs.Length; i++)
            {
                var oS = oSs[i];

                // A pattern ending in ".*" loses the dot: "10.*" becomes "10*". The exact "*.*"
                // and the two-character ".*" are left unchanged.
                if (oS.EndsWith(".*") && oS.Length > 2 && oS != "*.*")
                {
                    oS = oS.Substring(0, oS.Length - 2) + "*";
                }

                if (LevelVersionParser.parseLevel(oS, os))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info(" oSs: " + ArrayToString(oSs) + " os: " + os + " result: " + result);
            return result;
        }

        /// <summary>
        /// A null language from EnvironmentManager becomes the literal text "null" so it can be
        /// logged and passed to parseOsLang.
        /// </summary>
        public bool EvalOsLangs(string[] osLangs)
        {
            string oslang = Environment.EnvironmentManager.Instance.NLSOSLang;

            if (oslang == null)
                oslang = "null";

            bool result = false;

            for (int i = 0; i < osLangs.Length; i++)
            {

                // Matching rules for language patterns belong to parseOsLang. The first pattern
                // that matches ends the loop.
                if (LevelVersionParser.parseOsLang(osLangs[i], oslang))
                {
                    result = true;
                    break;
                }

            }
            LogUtil.Logger.Info("osLangs: " + ArrayToString(osLangs) + " osLang: " + oslang + " result: " + result);
            return result;
        }

        /// <summary>
        /// Unlike EvalOsLangs, no pattern syntax is involved. Each entry is trimmed and compared
        /// whole with the language string, ignoring case.
        /// </summary>
        public bool EvalOsNLangs(string[] osLangs)
        {
            // A null language becomes "null"; otherwise the value is trimmed.
            string oslang = Environment.EnvironmentManager.Instance.NLSOSNLang;
            if (oslang == null)
                oslang = "null";
            oslang = oslang.Trim();
            bool result = false;

            for (int i = 0; i < osLangs.Length; i++)
            {
                // String.Compare with ignoreCase true uses the current culture, so " EN " matches
                // "en".
                if (String.Compare(osLangs[i].Trim(), oslang, true) == 0)
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info("osLangs: " + ArrayToString(osLangs) + " osNLang: " + oslang + " result: " + result);
            return result;
        }

        /// <summary>
        /// True when any entry matches a PnP ID from the parser. Each entry is evaluated separately
        /// by the private overload.
        /// </summary>
        public bool EvalPnPID(string[] pnpIDs)
        {
            bool result = false;

            for (int i = 0; i < pnpIDs.Length; i++)
            {
                if (EvalPnPID(pnpIDs[i]))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info(" result: " + result);
            return result;
        }

        /// <summary>
        /// Check if the pnp is exist in the system.
        /// </summary>
        /// <param name="pnpID">a string with one or many pnpid</param>
        /// <returns>true:o the string pnpid exist in the system.
        /// false: the stirng pnpid did not match any pnpid in the system.</returns>
        private bool EvalPnPID(string pnpID)
        {
            bool isORColopon = false;
            Regex regexCC = null;//For ,
            // Comma-separated input works as in IsHardwareIdMatch: every part must appear in the
            // same PnP ID. "ven_8086,dev_1234" builds "(?=.*?ven_8086)(?=.*?dev_1234)".
            if (pnpID.Contains(","))
            {
                isORColopon = true;
                String subStr = string.Empty;
                string[] subArry = pnpID.Split(',');
                foreach (string arry in subArry)
                {
                    if (arry != string.Empty)
                    {
                        subStr = subStr + "(?=.*?" + arry.ToLower() + ")";
                    }
                }
                regexCC = new Regex(subStr);
            }

            CultureInfo culInfo = new System.Globalization.CultureInfo(US_CULTURE, false);
            String[] pnpid = parser.PnPIDs;
            // Without a comma, the trimmed, lowercased entry only has to be a substring of a
            // lowercased PnP ID.
            String searchID = pnpID.ToLower(culInfo).Trim();
            bool isMatched = false;
            // The first PnP ID that matches is logged and ends the search. An empty PnP ID list
            // gives false.
            for (int i = 0; i < pnpid.Length; i++)
            {
                if (isORColopon)
                {
                    if (regexCC.IsMatch(pnpid[i].ToLower(culInfo).Trim()))
                    {
                        isMatched = true;
                        LogUtil.Logger.Info("pnpID: " + pnpID + " match " + pnpid[i]);
                        break;
                    }
                }
                else if (pnpid[i].ToLower(culInfo).Trim().Contains(searchID))
                {
                    isMatched = true;
                    LogUtil.Logger.Info("pnpID: " + pnpID + " match " + pnpid[i]);
                    break;
                }
            }

            LogUtil.Logger.Info("Result for " + pnpID + " = " + isMatched);
            return isMatched;
        }

        /// <summary>
        /// The machine type model comes from EnvironmentManager. Each system pattern goes to
        /// parseSypportedSystems, and the first match wins.
        /// </summary>
        public bool EvalSupportedSystems(string[] systems)
        {
            string system = Environment.EnvironmentManager.Instance.MTM;
            bool result = false;
            for (int i = 0; i < systems.Length; i++)
            {
                if (LevelVersionParser.parseSypportedSystems(systems[i], system))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info("systems: " + ArrayToString(systems) + " system: " + system + " result: " + result);
            return result;
        }

        /// <summary>
        /// A null vendor gives false without logging. Otherwise each entry is treated as a level
        /// pattern against the parser's vendor string.
        /// </summary>
        public bool EvalSystemVendor(string[] vendors)
        {
            string vendor = parser.SystemVendor;
            if (vendor == null)
                return false;
            bool result = false;
            for (int i = 0; i < vendors.Length; i++)
            {
                if (LevelVersionParser.parseLevel(vendors[i], vendor))
                {
                    result = true;
                    break;
                }
            }
            LogUtil.Logger.Info("vendors: " + ArrayToString(vendors) + " vendor: " + vendor + " result: " + result);
            return result;
        }

        /// <summary>
        /// A null CPU string gives false. Both sides are trimmed before comparing, and no log line
        /// is written for this check.
        /// </summary>
        public bool EvalCPU(string[] cpus)
        {
            string cpu = parser.CPU;
            if (cpu == null)
                return false;

            bool result = false;
            for (int i = 0; i < cpus.Length; i++)
            {
                if (Telrevex.Util.StringUtilities.Compare(cpu.Trim(), cpus[i].Trim(), true))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
