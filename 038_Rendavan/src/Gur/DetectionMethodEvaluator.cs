/*
 * Evaluates a single detection-method rule from a package against the current machine and returns
 * whether it matches. EvalDetectionMethod records the rule's element name in EnvironmentManager,
 * picks a private evaluator by that name and sets checkInfo to a short label for the check. Each
 * evaluator casts the rule to its element type, reshapes its fields (dates to strings, single
 * values to one-element arrays, hex text to bytes) and hands them to the injected
 * IEgatherDetectionMethods, to its own RegistryDetectionMethods, or to the static
 * NoEgatherDetectionMethods. Driver, file, external-detection and registry-key checks are tried
 * under two Wow64 redirection states and pass if either attempt matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Specialized;
using Telrevex.XmlPackageProcessor;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;

namespace Rendavan.Gur
{
    public class DetectionMethodEvaluator
    {
        #region Declaration
        /// <summary>
        /// Supplied by the caller; handles the hardware, BIOS, OS and driver queries.
        /// </summary>
        private IEgatherDetectionMethods egatherDetectionMethods;
        /// <summary>
        /// Created per evaluator; serves only the _RegistryKey and _RegistryKeyValue checks.
        /// </summary>
        private RegistryDetectionMethods registryDetectionMethods;

        public DetectionMethodEvaluator(IEgatherDetectionMethods detectionMethods)
        {
            egatherDetectionMethods = detectionMethods;
            registryDetectionMethods = new RegistryDetectionMethods();
        }

        /// <summary>
        /// Element names that EvalDetectionMethod matches exactly and case-sensitively against
        /// IRule.ElementName; any other name is rejected with an ArgumentException.
        /// </summary>
        public const string ADD_REMOVE_PROGRAMS = "_AddRemovePrograms";
        public const string BIOS = "_Bios";
        public const string BIOS_DATE = "_BiosDate";
        public const string COREQ = "_Coreq";
        public const string DRIVER = "_Driver";
        public const string EMBEDDED_CONTROLLER_VERSION = "_EmbeddedControllerVersion";
        public const string EXTERNAL_DETECTION = "_ExternalDetection";
        public const string FILE_VERSION = "_FileVersion";
        public const string FILE_DATE = "_FileDate";
        public const string FILE_EXISTS = "_FileExists";
        public const string FREE_SPACE = "_FreeSpace";
        public const string HDD = "_HDD";
        public const string MEM_DETECT = "_MemDetect";
        public const string OS = "_OS";
        public const string OS_LANG = "_OSLang";
        public const string OS_NLANG = "_OSNLang";
        public const string PNP_ID = "_PnPID";
        public const string REGISTRY_KEY = "_RegistryKey";
        public const string REGISTRY_KEY_VALUE = "_RegistryKeyValue";
        public const string SUPPORTED_SYSTEMS = "_SupportedSystems";
        public const string SYSTEM_VENDOR = "_SystemVendor";
        public const string CPU = "_CPUAddressWidth";
        public const string IOCtl = "_Ioctl";
        public const string OpticalDrive = "_OpticalDriveDetection";
        public const string WINDOWS_BUILD_VERSION = "_WindowsBuildVersion";
        public const string FIRMWARE = "_Firmware";
        #endregion

        #region Logic functions
        /// <summary>
        /// deal with the logic for each method
        /// </summary>
        /// <param name="detectionMethod"></param>
        public bool EvalDetectionMethod(IRule detectionMethod, bool isForSeverityOverride, 
            ref bool isInboxDriver, ref string matchedHardwareId, ref string checkInfo)
        {
            // Set before dispatch, so the current method name is recorded even when the element
            // name turns out to be invalid and an exception follows.
            EnvironmentManager.Instance.CurrentDetectMethod = detectionMethod.ElementName;

            switch (detectionMethod.ElementName)
            {
                case ADD_REMOVE_PROGRAMS:
                    bool actualAddRemoveProg = EvalAddRemovePrograms(detectionMethod);
                    checkInfo = "software condition check";
                    return actualAddRemoveProg;

                case BIOS:
                    bool actualBios = EvalBios(detectionMethod);
                    checkInfo = "BIOS condition check";
                    return actualBios;

                case BIOS_DATE:
                    bool actualBiosDate = EvalBiosDate(detectionMethod);
                    checkInfo = "BIOS date condition check";
                    return actualBiosDate;

                case COREQ:
                    bool actualCoreq = EvalCoreq(detectionMethod);
                    checkInfo = "coreq condition check";
                    return actualCoreq;

                case DRIVER:
                    bool actualDriver = false;
                    //check the drivers in 64-bit mode 
                    Wow64.DisableRedirection();
                    // First attempt runs with redirection disabled; EnableRedirection is called
                    // before any retry so later work sees the default state again.
                    actualDriver = EvalDriver(detectionMethod, isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId);
                    Wow64.EnableRedirection();
                    if (!actualDriver)
                    {
                        // The second attempt runs only when the first failed, and it can overwrite
                        // isInboxDriver and matchedHardwareId with its own results.
                        actualDriver = EvalDriver(detectionMethod, isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId);
                    }

                    checkInfo = "driver condition check";
                    return actualDriver;

                case EMBEDDED_CONTROLLER_VERSION:
                    bool actualEC = EvalEmbeddedControllerVersion(detectionMethod);
                    checkInfo = "embedded controller version condition check";
                    return actualEC;

                case EXTERNAL_DETECTION:
                    bool actualExternalDetecion = false;
                    //check in 64-bit mode 
                    Wow64.DisableRedirection();
                    // Same two-pass pattern as the driver check: redirection disabled first, then
                    // the default state only if the first pass returned false.
                    actualExternalDetecion = EvalExternalDetection(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!actualExternalDetecion)
                    {
                        actualExternalDetecion = EvalExternalDetection(detectionMethod);
                    }

                    checkInfo = "external detection file return result check";
                    return actualExternalDetecion;

                case FILE_DATE:
                    bool actualFileDate = false;
                    //check in 64-bit mode 
                    Wow64.DisableRedirection();
                    // Two passes: the date check reruns with redirection enabled only when the
                    // first pass returned false.
                    actualFileDate = EvalFileDate(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!actualFileDate)
                    {
                        actualFileDate = EvalFileDate(detectionMethod);
                    }
                    checkInfo = "file date condition check";
                    return actualFileDate;

                case FILE_VERSION:
                    bool actualFileVer = false;
                    //check in 64-bit mode 
                    Wow64.DisableRedirection();
                    // Two passes: the version check reruns with redirection enabled only when the
                    // first pass returned false.
                    actualFileVer = EvalFileVersion(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!actualFileVer)
                    {
                        actualFileVer = EvalFileVersion(detectionMethod);
                    }
                    checkInfo = "file version condition check";
                    return actualFileVer;

                case FILE_EXISTS:
                    bool actualFileExists = false;
                    //check in 64-bit mode 
                    Wow64.DisableRedirection();
                    // Two passes: the existence check reruns with redirection enabled only when
                    // the first pass returned false.
                    actualFileExists = EvalFileExists(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!actualFileExists)
                    {
                        actualFileExists = EvalFileExists(detectionMethod);
                    }
                    checkInfo = "file existence condition check";
                    return actualFileExists;

                case FREE_SPACE:
                    bool actualFreeSpace = EvalFreeSpace(detectionMethod);
                    checkInfo = "free space condition check";
                    return actualFreeSpace;

                case HDD:
                    bool actualHDD = EvalHDD(detectionMethod);
                    checkInfo = "HDD condition check";
                    return actualHDD;

                case MEM_DETECT:
                    bool actualMem = EvalMemDetect(detectionMethod);
                    checkInfo = "memory condition check";
                    return actualMem;

                case OS:
                    bool actualOS = EvalOS(detectionMethod);
                    checkInfo = "OS condition check";
                    return actualOS;

                case OS_LANG:
                    bool actualOsLang = EvalOsLang(detectionMethod);
                    checkInfo = "_OSLang condition check";
                    return actualOsLang;

                case OS_NLANG:
                    bool actualOsNLang = EvalOsNLang(detectionMethod);
                    checkInfo = "_OSNLang condition check";
                    return actualOsNLang;

                case PNP_ID:
                    bool actualPnpId = EvalPnpID(detectionMethod);
                    checkInfo = "PNP id condition check";
                    return actualPnpId;

                case REGISTRY_KEY:
                    // Unlike the file checks, the redirection handling for registry keys sits
                    // inside EvalRegistryKey, in the reverse order.
                    bool actualRki = EvalRegistryKey(detectionMethod);
                    checkInfo = "registry key condition check";
                    return actualRki;

                case REGISTRY_KEY_VALUE:
                    bool actualRkiValue = EvalRegistryKeyValue(detectionMethod);
                    checkInfo = "registry keyvalue condition check";
                    return actualRkiValue;

                case SUPPORTED_SYSTEMS:
                    bool actualSupportedSystems = EvalSupportedSystems(detectionMethod);
                    checkInfo = "suported system condition check";
                    return actualSupportedSystems;

                case SYSTEM_VENDOR:
                    bool actualSystemVendor = EvalSystemVendor(detectionMethod);
                    checkInfo = "system vendor condition check";
                    return actualSystemVendor;

                case CPU:
                    bool actualCPU = EvalCPU(detectionMethod);
                    checkInfo = "CPU condition check";
                    return actualCPU;

                case IOCtl:
                    bool actualIoctl = EvalIOCtl(detectionMethod);
                    checkInfo = "IO Ctrl condition check";
                    return actualIoctl;

                case OpticalDrive:
                    bool actualOpticalDriver = EvalOpticalDrive(detectionMethod);
                    checkInfo = "optical driver condition check";
                    return actualOpticalDriver;

                case WINDOWS_BUILD_VERSION:
                    bool actualWindowsBuildVersion = EvalWindowsBuildVersion(detectionMethod);
                    checkInfo = "windows build version condition check";
                    return actualWindowsBuildVersion;

                case FIRMWARE:
                    bool actualFirmware = EvalFirmware(detectionMethod);
                    checkInfo = "firmware condition check";
                    return actualFirmware;

                default:
                    // checkInfo is a ref parameter, so the caller sees an empty string even though
                    // an exception is thrown next.
                    checkInfo = string.Empty;
                    throw new ArgumentException(detectionMethod.ElementName + " is not a valid element.");
            }
        }
        #endregion

        #region Eval individual methods
        /// <summary>
        /// With HexToDecimal set, a version that IsHexVersion rejects fails the rule at once;
        /// otherwise the converted text is used. The rule can only pass when at least one hardware
        /// ID is given.
        /// </summary>
        private bool EvalFirmware(Telrevex.XmlPackageProcessor.IRule firmware)
        {
            _FirmwareElement dd = (_FirmwareElement)firmware;

            string convertVersion = null;
            if (dd.HexToDecimal)
            {
                if (egatherDetectionMethods.IsHexVersion(dd.Version))
                {
                    convertVersion = egatherDetectionMethods.HexVersionConverter(dd.Version);
                }
                else
                {
                    return false;
                }
            }

            // convertVersion is non-null here whenever HexToDecimal is true, because the non-hex
            // case has already returned false.
            string version = dd.HexToDecimal ? convertVersion : dd.Version;
            string[] hardwareIds = dd.HardwareIDs;

            if (hardwareIds != null && hardwareIds.Length > 0)
            {
                return egatherDetectionMethods.EvalFirmwareVersionByHardwareIDsByVersion(hardwareIds, version, dd.HexToDecimal);
            }

            return false;

        }
        /// <summary>
        /// Levels win when the array has at least one entry; a null or empty Level falls through to
        /// the version check, which may then receive a null array.
        /// </summary>
        private bool EvalWindowsBuildVersion(IRule windowsBuild)
        {
            _WindowsBuildVersionElement dd = (_WindowsBuildVersionElement)windowsBuild;
            string[] levels = dd.Level;
            string[] versions = dd.Version;

            if (levels != null && levels.Length > 0)
            {
                return egatherDetectionMethods.EvalWindowsBuildVersionByLevel(levels);
            }
            else
            {
                return egatherDetectionMethods.EvalWindowsBuildVersionByVersion(versions);
            }
        }
        private bool EvalAddRemovePrograms(IRule addRemove)
        {
            // The IDs are passed through unchanged; how they are matched is up to the injected
            // implementation.
            string[] ids = ((Telrevex.XmlPackageProcessor._AddRemoveProgramsElement) addRemove).Id;
            return egatherDetectionMethods.EvalAddRemovePrograms(ids);
        }

        private bool EvalBios(IRule bios)
        {
            string[] levels = ((Telrevex.XmlPackageProcessor._BiosElement) bios).Level;

            return egatherDetectionMethods.EvalBiosByLevel(levels);
        }

        /// <summary>
        /// Each date becomes year-month-day with a zero-padded month and day, for example 2007,
        /// January, 5 becomes "2007-01-05"; the year is not padded.
        /// </summary>
        private bool EvalBiosDate(IRule bios)
        {
            DateTime[] dates = ((Telrevex.XmlPackageProcessor._BiosDateElement ) bios).Date;
            StringCollection dateList = new StringCollection();

            foreach (DateTime date in dates)
            {
                string dateStr;
                dateStr = date.Year.ToString() + "-" + (date.Month < 10 ? "0" : "") + date.Month.ToString() + "-" + (date.Day < 10 ? "0" : "") + date.Day.ToString();    //date must be formated as "2007-01-28"
                dateList.Add(dateStr);
            }

            string[] dateArr;
            dateArr = new string[dateList.Count];
            // The StringCollection is copied into a plain array, which is the form EvalBiosDate
            // takes.
            dateList.CopyTo(dateArr, 0);
            return egatherDetectionMethods.EvalBiosDate(dateArr);
        }

        /// <summary>
        /// A non-null Level takes precedence over Version; the name and the chosen bound go to the
        /// static NoEgatherDetectionMethods.
        /// </summary>
        private bool EvalCoreq(IRule coreq)
        {
            Telrevex.XmlPackageProcessor._CoreqElement coreqTarget = 
                coreq as Telrevex.XmlPackageProcessor._CoreqElement;

            if (coreqTarget.Level != null)
            {
                return NoEgatherDetectionMethods.evalCoreqByLevel(
                    coreqTarget.Name, coreqTarget.Level);
            }
            else
            {
                return NoEgatherDetectionMethods.evalCoreqByVersion(
                    coreqTarget.Name, coreqTarget.Version);
            }
        }

        /// <summary>
        /// Picks a lookup key by priority: a non-empty hardware ID list, then the service name,
        /// then the file path. Within each, a non-null Level is used before Version. The date is
        /// formatted only when HasDate is set and is null otherwise.
        /// </summary>
        private bool EvalDriver(IRule driver, bool isForSeverityOverride, ref bool isInboxDriver, ref string matchedHardwareId)
        {
            bool result = false;
            Telrevex.XmlPackageProcessor._DriverElement drvr = driver as Telrevex.XmlPackageProcessor._DriverElement;
            string date = null;
            if (drvr.HasDate)
            {
                System.Globalization.CultureInfo culture = CultureInfo.InvariantCulture;
                // Invariant culture with "yyyy-MM-dd" gives, for example, "2007-01-28" whatever
                // the machine's regional settings.
                date = drvr.Date.ToString("yyyy-MM-dd", culture);
            }
            string driverName = drvr.ServiceName;
            string path = drvr.File;
            string[] hardwareIds = drvr.HardwareID;
            string level = drvr.Level;
            string version = drvr.Version;

            if ((hardwareIds != null) && (hardwareIds.Length != 0))
            {
                if (level != null)
                {
                    // Only the hardware-ID calls report back isInboxDriver and matchedHardwareId;
                    // the service-name and file branches leave them as they came in.
                    result = egatherDetectionMethods.EvalDriverVersionByHardwareIDByLevel(hardwareIds, level, date, ref isInboxDriver, ref matchedHardwareId);
                }
                else
                {
                    result = egatherDetectionMethods.EvalDriverVersionByHardwareIDByVersion(hardwareIds, version, date, ref isInboxDriver, ref matchedHardwareId);
                }

                // When evaluating for a severity override, a match on an inbox driver is reported
                // as no match, so it cannot drive the override.
                if (isForSeverityOverride && isInboxDriver)           // Temporary fix for Inbox driver over writing severity to Rollout
                {
                    return false;
                }
            }
            else if (driverName != null)
            {
                if (level != null)
                {
                    result = egatherDetectionMethods.EvalDriverByServiceNameByLevel(driverName, level, date);
                }
                else
                {
                    result = egatherDetectionMethods.EvalDriverByServiceNameByVersion(driverName, version, date);
                }
            }
            else
            {
                if (level != null)
                {
                    result = egatherDetectionMethods.EvalDriverByFileByLevel(path, level, date);
                }
                else
                {
                    result = egatherDetectionMethods.EvalDriverByFileByVersion(path, version, date);
                }
            }

            return result;
        }

        /// <summary>
        /// Same choice as the Windows build check: a non-empty Level array wins, otherwise the
        /// Version array is used.
        /// </summary>
        private bool EvalEmbeddedControllerVersion(IRule embedded)
        {
            Telrevex.XmlPackageProcessor._EmbeddedControllerVersionElement dd = (Telrevex.XmlPackageProcessor._EmbeddedControllerVersionElement) embedded;
            string[] levels = dd.Level;
            string[] versions = dd.Version;

            if (levels != null && levels.Length > 0)
            {
                return egatherDetectionMethods.EvalEmbeddedControllerVersionByLevel(levels);
            }
            else
            {
                return egatherDetectionMethods.EvalEmbeddedControllerVersionByVersion(versions);
            }
        }

        private bool EvalExternalDetection(IRule external)
        {
            Telrevex.XmlPackageProcessor._ExternalDetectionElement ed = (Telrevex.XmlPackageProcessor._ExternalDetectionElement) external;

            String xmlvalue = ed.Value;
            String xmlrc = ed.RC;

            // The rule's Value and expected RC are both passed as text; comparing them is left to
            // NoEgatherDetectionMethods.
            bool result = NoEgatherDetectionMethods.evalExternalDetection(ed.Value, xmlrc);
            return result;
        }

        /// <summary>
        /// Dates are written without zero padding, so 2007, January, 5 becomes "2007-1-5", unlike
        /// the padded form used for BIOS dates. A missing operator defaults to "EQ".
        /// </summary>
        private bool EvalFileDate(IRule fileDate)
        {
            Telrevex.XmlPackageProcessor._FileDateElement dd = (Telrevex.XmlPackageProcessor._FileDateElement) fileDate;
            String path = dd.File;
            String datetimeOperator = dd.OperatorDT;
            DateTime[] arylDateTime = dd.Date;
            short[] arylTimeZone = dd.TimeZone;
            String[] arylDate = new String[arylDateTime.Length];
            int[] arylTimeZoneInt = new int[arylTimeZone.Length];

            // The loop runs over the dates and reads TimeZone at the same index, so TimeZone needs
            // at least as many entries as Date; any extra time-zone slots stay 0 in
            // arylTimeZoneInt.
            for (int i = 0; i < arylDateTime.Length; i++)
            {
                arylDate[i] = arylDateTime[i].Year.ToString() + "-" + arylDateTime[i].Month.ToString() + "-" + arylDateTime[i].Day.ToString();
                arylTimeZoneInt[i] = Convert.ToInt32(arylTimeZone[i]);
            }

            if (datetimeOperator == null)
            {
                return NoEgatherDetectionMethods.evalFileDate(path, "EQ", arylDate, arylTimeZoneInt);
            }
            else
            {
                return NoEgatherDetectionMethods.evalFileDate(path, datetimeOperator, arylDate, arylTimeZoneInt);
            }
        }

        /// <summary>
        /// A non-null Level is used before Version; the path is passed unchanged.
        /// </summary>
        private bool EvalFileVersion(IRule fileVersion)
        {
            Telrevex.XmlPackageProcessor._FileVersionElement dd = (Telrevex.XmlPackageProcessor._FileVersionElement) fileVersion;
            String path = dd.File;
            String level = dd.Level;
            String version = dd.Version;

            if (level != null)
            {
                return NoEgatherDetectionMethods.evalFileVersionByLevel(path, level);
            }
            else
            {
                return NoEgatherDetectionMethods.evalFileVersionByVersion(path, version);
            }
        }

        private bool EvalFileExists(IRule fileExist)
        {
            Telrevex.XmlPackageProcessor._FileExistsElement dd = (Telrevex.XmlPackageProcessor._FileExistsElement) fileExist;
            string file = dd.File;
            // The single path is wrapped in a one-element array, the form evalFileExists takes.
            string[] files = new string[1];
            files[0] = file;

            return NoEgatherDetectionMethods.evalFileExists(files);
        }

        /// <summary>
        /// The operator and the disk-space amount are passed as raw strings; parsing and comparing
        /// happen in NoEgatherDetectionMethods.
        /// </summary>
        private bool EvalFreeSpace(IRule freeSpace)
        {
            Telrevex.XmlPackageProcessor._FreeSpaceElement dd = (Telrevex.XmlPackageProcessor._FreeSpaceElement) freeSpace;
            string freespaceOperator = dd.OperatorFS;
            string diskspace = dd.DiskSpace;

            return NoEgatherDetectionMethods.evalFreeSpace(freespaceOperator, diskspace);
        }

        private bool EvalHDD(IRule HDD)
        {
            Telrevex.XmlPackageProcessor._HDDElement dd = (Telrevex.XmlPackageProcessor._HDDElement) HDD;
            string model = dd.Model;
            string[] levels = dd.Level;
            string[] versions = dd.Version;

            // Only null is tested here, so an empty Level array still takes the by-level path,
            // unlike the build-version and embedded-controller checks.
            if (levels != null)
            {
                return egatherDetectionMethods.EvalHDDByLevel(model, levels);
            }
            else
            {
                return egatherDetectionMethods.EvalHDDByVersion(model, versions);
            }
        }

        /// <summary>
        /// Like free space, the operator and memory amount go through unparsed.
        /// </summary>
        private bool EvalMemDetect(IRule memDetect)
        {
            Telrevex.XmlPackageProcessor._MemDetectElement dd = (Telrevex.XmlPackageProcessor._MemDetectElement) memDetect;
            string memoryOperator = dd.OperatorMD;
            string memory = dd.Memory;

            return NoEgatherDetectionMethods.evalMemDetect(memoryOperator, memory);
        }

        private bool EvalOS(IRule OS)
        {
            Telrevex.XmlPackageProcessor._OSElement dd = (Telrevex.XmlPackageProcessor._OSElement) OS;
            string[] os = dd.OsNames;

            return egatherDetectionMethods.EvalOs(os);
        }

        /// <summary>
        /// The language strings are passed through unchanged to EvalOsNLangs.
        /// </summary>
        private bool EvalOsNLang(IRule osNLang)
        {
            Telrevex.XmlPackageProcessor._OSNLangElement dd = (Telrevex.XmlPackageProcessor._OSNLangElement) osNLang;
            string[] cultureInfos = dd.Langs;

            return egatherDetectionMethods.EvalOsNLangs(cultureInfos);
        }

        private bool EvalOsLang(IRule osLang)
        {
            Telrevex.XmlPackageProcessor._OSLangElement dd = (Telrevex.XmlPackageProcessor._OSLangElement) osLang;
            Language[] langs = dd.Langs;
            String[] uiLangs = new string[langs.Length];

            for (int i = 0; i < langs.Length; i++)
            {
                // Each Language value becomes its ToString form, which for an enum is its member
                // name.
                uiLangs[i] = langs[i].ToString();
            }
            return egatherDetectionMethods.EvalOsLangs(uiLangs);
        }

        private bool EvalPnpID(IRule pnpId)
        {
            Telrevex.XmlPackageProcessor._PnPIDElement dd = (Telrevex.XmlPackageProcessor._PnPIDElement) pnpId;
            // The single PnP ID is wrapped in a one-element array for EvalPnPID.
            string[] pnpIdArr = new string[1];
            pnpIdArr[0] = dd.PnPId;
            return egatherDetectionMethods.EvalPnPID(pnpIdArr);
        }

        private bool EvalRegistryKey(IRule registryKey)
        {
            Telrevex.XmlPackageProcessor._RegistryKeyElement rkie = registryKey as Telrevex.XmlPackageProcessor._RegistryKeyElement;

            // The first lookup runs in the current redirection state; a second lookup with
            // redirection disabled happens only on a miss, and redirection is enabled again
            // afterwards.
            bool result = registryDetectionMethods.EvalRegistryKey(rkie.Key);

            if (!result)
            {
                Wow64.DisableRedirection();
                result = registryDetectionMethods.EvalRegistryKey(rkie.Key);
                Wow64.EnableRedirection();
            }

            return result;
        }

        /// <summary>
        /// Picks one comparison by priority: an exact KeyValue, then Level, then Version; with none
        /// of them set the rule fails.
        /// </summary>
        private bool EvalRegistryKeyValue(IRule registryKeyValues)
        {
            Telrevex.XmlPackageProcessor._RegistryKeyValueElement rkvie = registryKeyValues as Telrevex.XmlPackageProcessor._RegistryKeyValueElement;

            if (rkvie.KeyValue != null)
                return EvalRegistryKeyValueByValue(rkvie);

            if (rkvie.Level != null)
                return EvalRegistryKeyValueByLevel(rkvie);

            if (rkvie.Version != null)
                return EvalRegistryKeyValueByVersion(rkvie);

            return false;
        }

        /// <summary>
        /// Converts KeyValue to match the registry type. DWORD is read as a decimal Int32, SZ and
        /// EXPAND_SZ stay strings, and MULTI_SZ is split on single spaces with each piece read as a
        /// hex byte, so "0A FF 3" becomes 0x0A, 0xFF, 0x03. Any other type returns false.
        /// </summary>
        private bool EvalRegistryKeyValueByValue(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
        {
            try
            {
                switch (registryKeyValues.Type)
                {
                    case KeyType.DWORD:
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, Int32.Parse(registryKeyValues.KeyValue));
                    case KeyType.EXPAND_SZ:
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
                    case KeyType.MULTI_SZ:
                        string[] kvs = registryKeyValues.KeyValue.Split(new char[] { ' ' });
                        byte[] bytes = new byte[kvs.Length];
                        for (int i = 0; i < kvs.Length; i++)
                        {
                            bytes[i] = Convert.ToByte(kvs[i], 16);
                        }
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, bytes);
                    case KeyType.SZ:
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
                }
            }
            catch (Exception ex)
            {
                // Any parse or registry failure is logged at Info level and rethrown as an
                // ArgumentException that keeps the original as its inner exception.
                LogUtil.Logger.Info(ex.Message.ToString());
                throw new ArgumentException("Somoe of the provided values are not valid or there was a problem accessing the Windows Registry", ex);
            }

            return false;
        }

        /// <summary>
        /// Key, value name and level go straight to the registry helper.
        /// </summary>
        private bool EvalRegistryKeyValueByLevel(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
        {
            return registryDetectionMethods.EvalRegistryValueByLevel(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Level);
        }

        /// <summary>
        /// Key, value name and version go straight to the registry helper.
        /// </summary>
        private bool EvalRegistryKeyValueByVersion(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
        {
            return registryDetectionMethods.EvalRegistryValueByVersion(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Version);
        }

        private bool EvalSupportedSystems(IRule supportedSystems)
        {
            Telrevex.XmlPackageProcessor._SupportedSystemsElement supportSystem = supportedSystems as Telrevex.XmlPackageProcessor._SupportedSystemsElement;
            // The system list from the element is passed through unchanged.
            return egatherDetectionMethods.EvalSupportedSystems(supportSystem.System);
        }

        private bool EvalSystemVendor(IRule systemVendor)
        {
            Telrevex.XmlPackageProcessor._SystemVendorElement systemName = systemVendor as Telrevex.XmlPackageProcessor._SystemVendorElement;
            // The vendor name from the element is passed through unchanged.
            return egatherDetectionMethods.EvalSystemVendor(systemName.Name);
        }

        private bool EvalCPU(IRule cpu)
        {
            Telrevex.XmlPackageProcessor._CPUElement cpuFamily = cpu as _CPUElement;
            // The element's CPU types are handed unchanged to the injected implementation.
            return egatherDetectionMethods.EvalCPU(cpuFamily.CPUTypes);
        }

        private bool EvalIOCtl(IRule ioCtl)
        {
            Telrevex.XmlPackageProcessor._IoctlElement ioctlDevices = ioCtl as _IoctlElement;
            // The device list is evaluated by the static NoEgatherDetectionMethods, not by the
            // injected implementation.
            return NoEgatherDetectionMethods.evalIoctl(ioctlDevices.Devices);
        }

        private bool EvalOpticalDrive(IRule opticalDrive)
        {
            Telrevex.XmlPackageProcessor._OpticalDriveDetectionElement opDrv = opticalDrive as Telrevex.XmlPackageProcessor._OpticalDriveDetectionElement;
            // Drive type and device name are both passed to the static helper, which decides how
            // to match them.
            return NoEgatherDetectionMethods.evalOpticalDrive(opDrv.DriveType, opDrv.DeviceName);
        }
        #endregion
    }
}
