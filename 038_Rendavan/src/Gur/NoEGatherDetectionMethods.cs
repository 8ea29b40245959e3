/*
 * Static boolean checks, each testing one detection condition on the local machine: an external
 * tool's exit code after a signature check, a file's last-write date or version, whether any of
 * several files exists (with a fallback between the 32-bit and 64-bit Program Files and System
 * folders), whether a required package is among GUR2.CandidateUpdates, free disk space and
 * installed memory read through WMI, and device or optical-drive presence decoded from the
 * bit-coded exit codes of tpisysidsu.exe and EnumCD.exe. The methods do not call one another, and
 * most return false on missing input. Most also catch exceptions and log through LogUtil.Logger;
 * the two file-version checks are the exception and return true when one is thrown. The public
 * name and mask fields pair each name with a single bit, and evalOpticalDrive uses the optical set
 * to build its request mask. Apart from these fields, the only shared state read is
 * GUR2.CandidateUpdates, in the coreq checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Management;
using Telrevex.Util;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;
using Rendavan.Environment;
using Evritra.CertificateValidation;
using Rendavan.Engine;
using Rendavan.Util;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Gur
{
    /// <summary>
    /// Methods for NO EGatherDetection Method. 
    /// </summary>
    public class NoEgatherDetectionMethods
    {
        /// <summary>
        /// Runs an external detection tool and checks its return code against the expected return codes
        /// </summary>
        /// <returns> true when the return code is one of the expected ones or the expected return code format is invalid, false otherwise</returns>
        public static bool evalExternalDetection(string exeFile, string expectedReturnCode)
        {
            if (exeFile == null)
                return false;
            if (exeFile.Equals(""))
                return false;
            // The whole command line is expanded, then cut at its first space: for "tool.exe -a
            // -b", exeCmd is "tool.exe" and exeParameter is "-a -b". Split always yields at least
            // one element, so exeCmd is the text before the first space.
            exeFile = PathExpander.getExpandedPath(exeFile, true);
            string exeCmd = "";
            string exeParameter = "";
            string[] exeArray = exeFile.Split(new char[] { ' ' });
            if (exeArray != null && exeArray.Length >= 1)
                exeCmd = exeArray[0];
            exeParameter = exeFile.Substring(exeCmd.Length).Trim();
            long returnCode = 0;
            bool returnFlag = false;

            try
            {
                // The format check comes before anything is launched, so a malformed expected-code
                // string never runs the tool.
                if (!StringUtilities.ValidateReturnCode(expectedReturnCode))
                {
                    returnFlag = true;
                    LogUtil.Logger.Error("Error format of ReturnCode");
                }
                else
                {
                    //Validate the signature of target EXE
                    string exeFilePath = exeCmd;
                    // A command with no backslash is resolved against the current directory for
                    // the signature check, the same directory later passed to ExecuteHideCommand
                    // as the working directory.
                    if (-1 == exeCmd.IndexOf("\\"))
                    {
                        exeFilePath = Path.Combine(System.Environment.CurrentDirectory, exeCmd);
                    }

                    // Any status other than TrustStatus.Trusted is logged, raised as an exception
                    // metric, and returns false at once. The tool is not run and the summary log
                    // below is skipped.
                    TrustStatus status = FileValidator.GetTrustStatus(exeFilePath);
                    if (TrustStatus.Trusted != status)
                    {
                        LogUtil.Logger.Info("External detection tool Signature Verification Failed, Dir:" + System.Environment.CurrentDirectory + "; Cmd:" + exeCmd + "; File:" + exeFilePath + "; TrustStatus:" + status.ToString());
                        Rendavan.Util.MetricEventFactory.ExceptionEventTaskParams mp = new Rendavan.Util.MetricEventFactory.ExceptionEventTaskParams();
                        mp.ExceptionInfo = "External detection tool Signature Verification Failed, Dir:" + System.Environment.CurrentDirectory + "; Cmd:" + exeCmd + "; File:" + exeFilePath + "; TrustStatus:" + status.ToString();
                        Rendavan.Util.NewMetricCollection.Exception(mp, "");
                        return false;
                    }

                    //exec exeFile
                    returnCode = (long)WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory, exeCmd, exeParameter);

                    foreach (long i in StringUtilities.ExtractDataFromRCString(expectedReturnCode))
                    {
                        if (i == returnCode)
                        {
                            returnFlag = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only logged and execution falls through with returnFlag as it
                // stood, so a failed launch yields false.
                LogUtil.Logger.Info("Problem executing external detection file, e:" + e.Message);
            }

            LogUtil.Logger.Info("ReturnCode: " + returnCode.ToString() + " ExpectedReturnCodes: " + expectedReturnCode + " Result: " + returnFlag.ToString());
            return returnFlag;
        }

        /// <summary>
        /// Each name has a matching single-bit mask in the next group, from bit 0 for GWWAN to bit
        /// 7 for SATAPM.
        /// </summary>
        static public string GWWAN = "GWWAN";
        static public string TOSA = "TOSA";
        static public string KARAFUTO = "KARAFUTO";
        static public string AKITA = "AKITA";
        static public string APS = "APS";
        static public string UB = "UB";
        static public string BDCB = "BDCB";
        static public string SATAPM = "SATAPM";

        static public int GWWAN_BITMASK = 0x00000001;
        static public int TOSA_BITMASK = 0x00000002;
        static public int KARAFUTO_BITMASK = 0x00000004;
        static public int AKITA_BITMASK = 0x00000008;
        static public int APS_BITMASK = 0x00000010;
        static public int UB_BITMASK = 0x00000020;
        static public int BDCB_BITMASK = 0x00000040;
        static public int SATAPM_BITMASK = 0x00000080;

        /// <summary>
        /// Optical drive type names; evalOpticalDrive compares each requested type against these
        /// without regard to case and ORs in the paired mask.
        /// </summary>
        static public string CD_ROM = "CD-ROM";
        static public string CD_R = "CD-R";
        static public string CD_RW = "CD-RW";
        static public string DVD_ROM = "DVD-ROM";
        static public string DVD_R = "DVD-R";
        static public string DVD_RAM = "DVD-RAM";
        static public string BD_ROM = "BD-ROM";
        static public string BD_RW = "BD-RW";
        static public string HD_DVD = "HD-DVD";

        /// <summary>
        /// These masks occupy bits 0 to 8 of the EnumCD.exe return code. They do not overlap bits
        /// 16 to 30, which evalOpticalDrive masks into countValue.
        /// </summary>
        static public int CD_ROM_BITMASK = 0x00000001;
        static public int CD_R_BITMASK = 0x00000002;
        static public int CD_RW_BITMASK = 0x00000004;
        static public int DVD_ROM_BITMASK = 0x00000008;
        static public int DVD_R_BITMASK = 0x00000010;
        static public int DVD_RAM_BITMASK = 0x00000020;
        static public int BD_ROM_BITMASK = 0x00000040;
        static public int BD_RW_BITMASK = 0x00000080;
        static public int HD_DVD_BITMASK = 0x00000100;

        /// <summary>
        /// Tests a file's last-write time against one date (GT, LT, EQ) or a date range (BT). Each
        /// date is given as year-month-day and paired with a whole-hour offset that is added to the
        /// UTC write time. Returns false for missing input, a date or offset count that does not
        /// fit the operator, a file not found even after the 32/64-bit folder retry, a date with
        /// fewer than three parts, or any exception.
        /// </summary>
        public static bool evalFileDate(string filePath, string operatorDT, string[] date, int[] timeZone)
        {
            bool result = false;
            if ((filePath == null) || (filePath == ""))
            {
                return false;
            }
            if (date == null)
            {
                return false;
            }
            if ((operatorDT == null) || (operatorDT == ""))
            {
                return false;
            }

            // either have one or two date strings is decided by the date condition 
            if (StringUtilities.Compare(operatorDT, "GT", true) || StringUtilities.Compare(operatorDT, "LT", true)
                || StringUtilities.Compare(operatorDT, "EQ", true))
            {
                if ((date.Length != 1) || (timeZone.Length != 1))
                {
                    return false;
                }
            }
            else if (StringUtilities.Compare(operatorDT, "BT", true))
            {
                if ((date.Length != 2) || (timeZone.Length != 2))
                {
                    return false;
                }
            }
            else
            {
                // Unknown operators are rejected here, so later code only sees GT, LT, EQ or BT.
                return false;
            }


            try
            {
                string redirectFile = string.Empty;
                string expandFilePath = PathExpander.getExpandedPath(filePath);
                bool isExist = File.Exists(expandFilePath);

                // if a file is accessing FileSystemRedirector but it's direct path doesn't exist
                // then get the path under x64/x86 folder and do the file time checking
                if (false == isExist)
                {
                    // Lowercasing lets the folder prefixes below, also lowercased, match
                    // regardless of the caller's casing.
                    expandFilePath = expandFilePath.ToLower();

                    string programFiles86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                    // The 64-bit Program Files path is derived by dropping " (x86)" from the
                    // 32-bit one, and SysWOW64 by renaming System32, so both stay on the drive the
                    // system reports.
                    string programFiles = programFiles86.ToLower().Replace("\\program files (x86)", "\\program files");

                    string system32 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
                    string syswow64 = system32.Replace("\\system32", "\\syswow64");


                    // The prefixes are compared in the form ConvertToShortPath returns, so a match
                    // needs expandFilePath to be written in that same form.
                    programFiles = PathExpander.ConvertToShortPath(programFiles).ToLower();
                    programFiles86 = PathExpander.ConvertToShortPath(programFiles86).ToLower();
                    system32 = PathExpander.ConvertToShortPath(system32).ToLower();
                    syswow64 = PathExpander.ConvertToShortPath(syswow64).ToLower();

                    // The second test keeps a path already under the x86 folder out of this
                    // branch, because in long form that folder's name begins with the 64-bit
                    // folder's name.
                    if ((expandFilePath.StartsWith(programFiles)) && (!expandFilePath.StartsWith(programFiles86)))
                    {
                        redirectFile = expandFilePath.Replace(programFiles, programFiles86);
                        isExist = File.Exists(redirectFile);
                    }
                    else if (expandFilePath.StartsWith(programFiles86))
                    {
                        redirectFile = expandFilePath.Replace(programFiles86, programFiles);
                        isExist = File.Exists(redirectFile);
                    }
                    else if ((expandFilePath.StartsWith(system32)) && (!expandFilePath.StartsWith(syswow64)))
                    {
                        // Only System32 maps to SysWOW64; a path already under SysWOW64 is not
                        // mapped back.
                        redirectFile = expandFilePath.Replace(system32, syswow64);
                        isExist = File.Exists(redirectFile);
                    }

                    // expandFilePath switches to the redirected path only if that file exists;
                    // otherwise isExist stays false and so does the result.
                    if (isExist)
                    {
                        expandFilePath = redirectFile;
                    }
                }


                if (isExist)
                {
                    FileInfo file = new FileInfo(expandFilePath);
                    // Any operator other than BT that reaches here is GT, LT or EQ, because the
                    // checks above rejected the rest.
                    if (!StringUtilities.Compare(operatorDT, "BT", true))
                    {
                        // compare date case
                        string[] dateElements = date[0].Split(new char[] { '-' });
                        int year = 0, month = 0, day = 0;
                        // The date string, split on '-', needs at least three parts; extra parts
                        // are ignored, and fewer leave result false with nothing logged.
                        // Convert.ToInt32 and the DateTime constructor throw on non-numeric or
                        // out-of-range parts, which the catch logs.
                        if (3 <= dateElements.Length)
                        {
                            year = System.Convert.ToInt32(dateElements[0]);
                            month = System.Convert.ToInt32(dateElements[1]);
                            day = System.Convert.ToInt32(dateElements[2]);
                            DateTime dt = new DateTime(year, month, day);
                            // timeZone[0] is taken as whole hours; for example, an offset of 8
                            // turns a UTC write time of 20:00 into 04:00 on the next day before
                            // comparing.
                            TimeSpan tz = new TimeSpan(timeZone[0], 0, 0);

                            DateTime fileModification = file.LastWriteTimeUtc.Add(tz);
                            switch (operatorDT.ToUpper())
                            {
                                case "EQ":
                                    // EQ compares only the calendar day through ToShortDateString,
                                    // so the time of day is ignored.
                                    if (fileModification.ToShortDateString().Equals(dt.ToShortDateString()))
                                    {
                                        result = true;
                                    }
                                    break;
                                case "GT":
                                    // GT and LT compare against midnight at the start of the given
                                    // day: GT holds for a write at any time after that midnight,
                                    // LT only for a write on an earlier day.
                                    if (DateTime.Compare(fileModification, dt) > 0)
                                    {
                                        result = true;
                                    }
                                    break;
                                case "LT":
                                    if (DateTime.Compare(fileModification, dt) < 0)
                                    {
                                        result = true;
                                    }
                                    break;
                            }

                            // The log shows the local LastWriteTime, not the offset-adjusted time
                            // used in the comparison.
                            LogUtil.Logger.Info("\nFile Date:     " + file.LastWriteTime.Year.ToString() + "-" + file.LastWriteTime.Month.ToString() + "-" + file.LastWriteTime.Day.ToString()
                                               + "\nCompare Date:  " + dt.Year.ToString() + "-" + dt.Month.ToString() + "-" + dt.Day.ToString()
                                               + "\nOperator: " + operatorDT
                                               + "\nResult: " + result.ToString());
                        }
                    }
                    else 
                    {
                        // compare from date to date
                        string[] fromElements = date[(int)CompareDateIndex.From].Split(new char[] { '-' });
                        // CompareDateIndex.From and CompareDateIndex.To index both date and
                        // timeZone, so each bound has its own offset.
                        string[] toElements = date[(int)CompareDateIndex.To].Split(new char[] { '-' });
                        int fromYear = 0, fromMonth = 0, fromDay = 0, toYear = 0, toMonth = 0, toDay = 0;
                        if ((3 <= fromElements.Length) && (3 <= toElements.Length))
                        {
                            fromYear = System.Convert.ToInt32(fromElements[0]);
                            fromMonth = System.Convert.ToInt32(fromElements[1]);
                            fromDay = System.Convert.ToInt32(fromElements[2]);
                            toYear = System.Convert.ToInt32(toElements[0]);
                            toMonth = System.Convert.ToInt32(toElements[1]);
                            toDay = System.Convert.ToInt32(toElements[2]);
                            DateTime fromDateTime = new DateTime(fromYear, fromMonth, fromDay);
                            DateTime toDateTime = new DateTime(toYear, toMonth, toDay);
                            TimeSpan fromTZ = new TimeSpan(timeZone[(int)CompareDateIndex.From], 0, 0);
                            TimeSpan toTZ = new TimeSpan(timeZone[(int)CompareDateIndex.To], 0, 0);

                            // The same UTC write time is shifted twice, once by each bound's
                            // offset.
                            DateTime fromFileModification = file.LastWriteTimeUtc.Add(fromTZ);
                            DateTime toFileModification = file.LastWriteTimeUtc.Add(toTZ);

                            // Both bounds are exclusive against midnight: the file must be later
                            // than the start of the From day and earlier than the start of the To
                            // day. A file written on the To day itself therefore fails.
                            if ((DateTime.Compare(fromFileModification, fromDateTime) > 0) && 
                                (DateTime.Compare(toFileModification, toDateTime) < 0))
                            {
                                result = true;
                            }

                            LogUtil.Logger.Info("\nFile Date:     " + file.LastWriteTime.Year.ToString() + "-" + file.LastWriteTime.Month.ToString() + "-" + file.LastWriteTime.Day.ToString()
                                               + "\nOperator: " + operatorDT
                                               + "\nFrom:  " + fromDateTime.Year.ToString() + "-" + fromDateTime.Month.ToString() + "-" + fromDateTime.Day.ToString()
                                               + "\nTo:  " + toDateTime.Year.ToString() + "-" + toDateTime.Month.ToString() + "-" + toDateTime.Day.ToString()
                                               + "\nResult: " + result.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Problem executing external detection file: _FileDate, e:" + e.Message);
            }
            
            return result;

        }

        /// <summary>
        /// Resolves the path, reads the file's version into a StringBuilder through
        /// VersionUtilities.GetVersionByFile, and matches it with LevelVersionParser.parseVersion.
        /// Returns false when no version can be read, but true when an exception is thrown.
        /// </summary>
        public static bool evalFileVersionByVersion(string file, string version)
        {
            if (file == null || string.Empty == file)
                return false;
            bool bVal = false;
            string strGetOutput = string.Empty;
            StringBuilder sb = new StringBuilder();

            try
            {
                // Update.Substitute runs before expansion. The x86 fallback test is
                // case-sensitive, so it fires only when the substituted text holds the folder name
                // in upper case and that path is missing; it then swaps in the 64-bit folder name.
                file = Update.Substitute(file);
                if (file.Contains("PROGRAM FILES (X86)") && !File.Exists(file))
                {
                    file = file.Replace("PROGRAM FILES (X86)", "program files");
                }

                file = PathExpander.getExpandedPath(file);
                if (VersionUtilities.GetVersionByFile(file, sb))
                {
                    strGetOutput = sb.ToString();
                    // The required version goes first and the file's version second.
                    bVal = LevelVersionParser.parseVersion(version, strGetOutput);
                }
            }
            catch (Exception ex)
            {
                bVal = true;
                LogUtil.Logger.Info("evalFileVersionByVersion exception: " + ex.ToString());
            }
            // strGetOutput stays empty in this log when no version was read.
            LogUtil.Logger.Info("File Version: " + strGetOutput + ", Validate Version: " + version + "Result: " + bVal.ToString());

            return bVal;
        }

        /// <summary>
        /// Same flow as evalFileVersionByVersion, without the Update.Substitute step or the x86
        /// fallback, and matching with LevelVersionParser.parseLevel; an exception again yields
        /// true.
        /// </summary>
        public static bool evalFileVersionByLevel(string file, string version)
        {
            if (file == null || string.Empty == file)
                return false;
            bool bVal = false;
            string strGetOutput = string.Empty;
            StringBuilder sb = new StringBuilder();

            try
            {
                file = PathExpander.getExpandedPath(file);
                if (VersionUtilities.GetVersionByFile(file, sb))
                {
                    strGetOutput = sb.ToString();
                    bVal = LevelVersionParser.parseLevel(version, strGetOutput);
                }
            }
            catch (Exception ex)
            {
                bVal = true;
                LogUtil.Logger.Info("evalFileVersionByLevel exception: " + ex.ToString());
            }
            LogUtil.Logger.Info("File Version: " + strGetOutput + ", Validate Version: " + version + "Result: " + bVal.ToString());

            return bVal;
        }

        /// <summary>
        /// Returns true as soon as any entry of files exists, checking entries in order. Null and
        /// empty entries are skipped, and a null array throws inside the try, so the result is
        /// false.
        /// </summary>
        public static bool evalFileExists(string[] files)
        {
            bool bVal = false;
            string strFile = string.Empty;

            try
            {
                for (int i = 0; i < files.Length; i++)
                {
                    strFile = files[i];
                    if (strFile == null)
                    {
                        strFile = string.Empty;
                    }
                    else
                    {
                        strFile = PathExpander.getExpandedPath(strFile);
                    }

                    if (string.Empty != strFile)
                    {
                        // The path is lowercased so the folder prefixes, all lowercased, compare
                        // without regard to case.
                        strFile = strFile.ToLower();
                        bVal = File.Exists(strFile);

                        if (false == bVal)
                        {
                            //Account for the WOW64 System32 and ProgramFiles redirection
                            string programFiles = System.Environment.GetEnvironmentVariable("PROGRAMFILES").ToLower();
                            if (programFiles.Contains("x86"))
                            {
                                programFiles = programFiles.Replace("program files (x86)", "program files");
                            }
                            string programFiles86 = programFiles.Contains("x86") ? programFiles : programFiles.Replace("program files", "program files (x86)");

                            string system32 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
                            string syswow64 = system32.Replace("\\system32", "\\syswow64");

                            programFiles = PathExpander.ConvertToShortPath(programFiles).ToLower();
                            programFiles86 = PathExpander.ConvertToShortPath(programFiles86).ToLower();
                            system32 = PathExpander.ConvertToShortPath(system32).ToLower();
                            syswow64 = PathExpander.ConvertToShortPath(syswow64).ToLower();

                            // The two tests below run one after the other: the first handles
                            // Program Files, the second System32. The second changes bVal only
                            // when the path lies under System32 or SysWOW64.
                            if (strFile.ToLower().StartsWith(programFiles) && 
                                !strFile.ToLower().StartsWith(programFiles86))
                            {
                                //32bit host application was looking at 64bit application folder
                                bVal = File.Exists(strFile.ToLower().Replace(programFiles, programFiles86));
                            }
                            else
                            {
                                //64bit host application was looking at 32bit application folder
                                strFile = strFile.ToLower().Replace(programFiles86, programFiles);
                                // This branch rewrites strFile itself, mapping an x86 prefix to
                                // the 64-bit folder. For a path outside Program Files the Replace
                                // changes nothing and the same file is checked again.
                                bVal = File.Exists(strFile);
                            }

                            // The System32 test sees strFile as rewritten above. A Program Files
                            // path cannot start with System32, so its result from the first test
                            // survives.
                            if (strFile.ToLower().StartsWith(system32) &&
                                !strFile.ToLower().StartsWith(syswow64))
                            {
                                //64bit host application was looking at 32bit System32 folder
                                bVal = File.Exists(strFile.ToLower().Replace(system32, syswow64));
                            }
                            else if (strFile.ToLower().StartsWith(syswow64))
                            {
                                //32bit host application was looking at 64bit System32 folder
                                strFile = strFile.ToLower().Replace(syswow64, system32);
                                bVal = File.Exists(strFile);
                            }

                        }

                        // The log names the entry as passed in, not the expanded or rewritten
                        // path.
                        LogUtil.Logger.Info("File Exist?: " + files[i] + ", Result: " + bVal.ToString());

                        if (bVal)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("evalFileExists exception: " + e.ToString());
            }

            return bVal;
        }

        /// <summary>
        /// Looks through GUR2.CandidateUpdates for a package whose name equals coreqName ignoring
        /// case and whose version satisfies coreqVersion under LevelVersionParser.parseVersion; the
        /// first such package makes the result true. A null or empty name, or a null candidate
        /// list, returns false without logging.
        /// </summary>
        public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
        {
            if (coreqName == null)
                return false;
            if (coreqName.Equals(""))
                return false;
            bool coreqConfirmed = false;
            string sAvailCoreqs = "";

            if (GUR2.CandidateUpdates == null)
                return coreqConfirmed;

            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool pn = (coreqName.ToLower()).Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool bVersion = LevelVersionParser.parseVersion(coreqVersion, GUR2.CandidateUpdates[i].Package.Version);
                // The single & evaluates both operands, so parseVersion runs for every candidate,
                // including those whose name does not match.
                if (pn & bVersion)
                {
                    coreqConfirmed = true;
                    // Only the matched package name is recorded, so the log lists at most one
                    // name.
                    sAvailCoreqs = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }

            LogUtil.Logger.Info("Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion "
                + coreqVersion + " \nAvailable coreqs: " + sAvailCoreqs + "\n\n Coreq evaluation result: " + coreqConfirmed.ToString());

            return coreqConfirmed;
        }


        /// <summary>
        /// Same search as evalCoreqByVersion, but each candidate's version is checked against
        /// coreqLevel with LevelVersionParser.parseLevel.
        /// </summary>
        public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
        {
            if (coreqName == null)
                return false;
            if (coreqName.Equals(""))
                return false;
            bool coreqConfirmed = false;
            string sAvailCoreqs = "";

            if (GUR2.CandidateUpdates == null)
                return coreqConfirmed;

            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool pn = (coreqName.ToLower()).Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                // As above, the single & runs parseLevel for every candidate regardless of the
                // name test.
                bool bVersion = LevelVersionParser.parseLevel(coreqLevel, GUR2.CandidateUpdates[i].Package.Version);
                if (pn & bVersion)
                {
                    coreqConfirmed = true;
                    sAvailCoreqs = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }

            LogUtil.Logger.Info("Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion "
                + coreqLevel + " \nAvailable coreqs: " + sAvailCoreqs + "\n\n Coreq evaluation result: " + coreqConfirmed.ToString());

            return coreqConfirmed;
        }

        /// <summary>
        /// Compares one logical disk's free space, in whole megabytes, with a size given as a
        /// number followed by MB or GB, using GT, LT or EQ. The disk is found through WMI by
        /// walking each physical drive, then its partitions, then their logical disks. The first
        /// logical disk on a primary partition, in the order WMI returns them, is used.
        /// </summary>
        public static bool evalFreeSpace(string operatorFS, string freeSpace)
        {
            bool bRet = false;
            ulong inputSpaceValue = 0;
            string inputFreeSpace = freeSpace;

            if ((operatorFS == null) || (operatorFS == ""))
            {
                return false;
            }

            if ((freeSpace == null) || (freeSpace == ""))
            {
                return false;
            }

            // Only outer whitespace is trimmed; the unit suffix must end the string, in any letter
            // case.
            freeSpace = freeSpace.Trim();

            string free_space = "";
            bool found = false;
            int retryCount = 0;
            // The loop runs at most twice: once normally, and once more after a
            // ManagementException that triggers a WMI service restart.
            while (true)
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive"))
                    using (ManagementObjectCollection drives = searcher.Get())
                    foreach (ManagementObject physicalmedia in drives)
                    {
                        using (ManagementObjectSearcher partitionsearcher = new ManagementObjectSearcher(String.Format("ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition", physicalmedia["DeviceID"])))
                        using (ManagementObjectCollection partitions = partitionsearcher.Get())
                        foreach (ManagementObject partition in partitions)
                        {
                            using (ManagementObjectSearcher diskssearcher = new ManagementObjectSearcher(String.Format("ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition", partition["DeviceID"])))
                            using (ManagementObjectCollection disks = diskssearcher.Get())
                            foreach (ManagementObject disk in disks)
                            {
                                // The PrimaryPartition test reads the partition but sits in the
                                // disk loop, so it repeats for each logical disk of that
                                // partition. The first match stops all three loops through found.
                                if (true.Equals(partition["PrimaryPartition"]))
                                {
                                    // Bytes become whole megabytes by integer division; for
                                    // example, 53687091200 bytes gives 51200.
                                    free_space = (ulong.Parse(disk["FreeSpace"].ToString()) / 1024 / 1024).ToString();
                                    found = true;
                                    break;
                                }
                            }//end foreach

                            if (found)
                            {
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }


                    // If no disk on a primary partition is found, free_space stays empty and the
                    // method returns false at once.
                    if (free_space == "")
                    {
                        return false;
                    }

                    // MB values are used as given and GB values are multiplied by 1024, so "50GB"
                    // becomes 51200; with the disk example above, EQ is true and GT false. Any
                    // other suffix returns false.
                    if (freeSpace.ToUpper().EndsWith("MB"))
                    {
                        freeSpace = freeSpace.Substring(0, (freeSpace.Length - 2));
                        inputSpaceValue = ulong.Parse(freeSpace);
                    }
                    else if (freeSpace.ToUpper().EndsWith("GB"))
                    {
                        freeSpace = freeSpace.Substring(0, (freeSpace.Length - 2));
                        inputSpaceValue = ulong.Parse(freeSpace) * 1024;
                    }
                    else
                    {
                        return false;
                    }

                    // An operator other than GT, LT or EQ leaves bRet false but is still logged.
                    switch (operatorFS.ToUpper())
                    {
                        case "GT":
                            if (ulong.Parse(free_space) > inputSpaceValue)
                            {
                                bRet = true;
                            }
                            break;
                        case "LT":
                            if (ulong.Parse(free_space) < inputSpaceValue)
                            {
                                bRet = true;
                            }
                            break;
                        case "EQ":
                            if (ulong.Parse(free_space) == inputSpaceValue)
                            {
                                bRet = true;
                            }
                            break;
                    }

                    LogUtil.Logger.Info("\nActual Free Space: " + free_space + "MB"
                                       + "\nFree Space Input:  " + inputFreeSpace
                                       + "\nOperator: " + operatorFS
                                       + "\nResult: " + bRet.ToString());
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error("Problem executing external detection file: _FileDate, e:" + e.Message);
                    // Only the first ManagementException restarts WMI and runs another pass. Any
                    // other exception, or a second one, falls through to the break with bRet as it
                    // stood, normally false.
                    if (e is System.Management.ManagementException && retryCount < 1)
                    {
                        retryCount += 1;
                        Tools.RestartWMIService();
                        continue;
                    }
                }
                // Reached after a successful pass or an exception that is not retried, and ends
                // the loop.
                break;
            }

            return bRet;
        }

        /// <summary>
        /// Sums the capacity of every physical memory module that WMI reports, in megabytes, and
        /// compares the total with a size given as MB or GB using GT, LT or EQ.
        /// </summary>
        public static bool evalMemDetect(string operatorMD, string memorySize)
        {
            bool bRet = false;
            ulong memory_size_value = 0;
            ulong memory_size_total = 0;
            string inputMemSize = memorySize;

            if ((operatorMD == null) || (operatorMD == ""))
            {
                return false;
            }

            if ((memorySize == null) || (memorySize == ""))
            {
                return false;
            }

            memorySize = memorySize.Trim();


            try
            {

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PhysicalMemory"))
                using (ManagementObjectCollection modules = searcher.Get())
                foreach (ManagementObject mo in modules)
                {
                    if (true == ((mo["Capacity"] != null)))
                    {
                        // Each module is converted to whole megabytes before summing, and modules
                        // with no Capacity value are skipped. For example, two modules of
                        // 8589934592 bytes give 8192 each, 16384 in all, which equals an input of
                        // "16GB".
                        memory_size_total += ulong.Parse(mo["Capacity"].ToString()) / 1024 / 1024;
                    }
                }
                
                // A zero total, from no modules or none with a capacity, returns false before the
                // input size is parsed.
                if (0 == memory_size_total)
                {
                    return false;
                }

                // Same unit rule as evalFreeSpace: MB as given, GB times 1024, and any other
                // suffix returns false.
                if (memorySize.ToUpper().EndsWith("MB"))
                {
                    memorySize = memorySize.Substring(0, (memorySize.Length - 2));
                    memory_size_value = ulong.Parse(memorySize);
                }
                else if (memorySize.ToUpper().EndsWith("GB"))
                {
                    memorySize = memorySize.Substring(0, (memorySize.Length - 2));
                    memory_size_value = ulong.Parse(memorySize) * 1024;
                }
                else
                {
                    return false;
                }

                switch (operatorMD.ToUpper())
                {
                    case "GT":
                        if (memory_size_total > memory_size_value)
                        {
                            bRet = true;
                        }
                        break;
                    case "LT":
                        if (memory_size_total < memory_size_value)
                        {
                            bRet = true;
                        }
                        break;
                    case "EQ":
                        if (memory_size_total == memory_size_value)
                        {
                            bRet = true;
                        }
                        break;
                }

                LogUtil.Logger.Info("\nActual Memory Size: " + memory_size_total.ToString() + "MB"
                                   + "\nMemory Size Input:  " + inputMemSize
                                   + "\nOperator: " + operatorMD
                                   + "\nResult: " + bRet.ToString());
            }
            catch (Exception e)
            {
                // Unlike evalFreeSpace there is no retry: a WMI error or a parse failure is logged
                // and the result is false.
                LogUtil.Logger.Error("Problem executing external detection file: _FileDate, e:" + e.Message);
            }

            return bRet;

        }

        /// <summary>
        /// Evaluate the result according to the return code of tpisysidsu.exe.
        /// </summary>
        /// <param name="deviceElements">devices to find</param>
        /// <returns>
        /// true: tpisysidsu.exe returns normally and device found
        /// false: tpisysidsu.exe returns normally and device not found
        /// </returns>
        public static bool evalIoctl(DeviceElement[] deviceElements)
        {
            bool ret = false;
            if (deviceElements == null || deviceElements.Length == 0)
            {
                return ret;
            }

            // build the parameter of tpisysidsu.exe
            // look like: -11 0 5000 -22 1 3100 -44 2 4000...
            string param = "";
            // Each element adds its Type, Index and Parameter in that order, each followed by a
            // space, so the argument string ends with a space.
            foreach (DeviceElement deviceElement in deviceElements)
            {
                param += deviceElement.Type.ToString() + " ";
                param += deviceElement.Index.ToString() + " ";
                param += deviceElement.Parameter + " ";
            }

            // failed execution: return value = int.MinValue
            // device(s) found: return value > 0
            // device(s) not found: return value = 0
            int returnValue = int.MinValue;
            // tpisysidsu.exe is run from EnvironmentManager.InstallDirectory, which is also its
            // working directory.
            returnValue = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "tpisysidsu.exe", param);

            if (returnValue == int.MinValue)
            {
                LogUtil.Logger.Info("Return code of tpisysidsu.exe is invalid.");
                return false;
            }

            // Bit i of a positive return code stands for deviceElements[i]; for example, 5 is
            // binary 101, which logs devices 0 and 2.
            if (returnValue > 0)
            {
                ret = true;
                try
                {
                    // for debug
                    string binReturnValue = Convert.ToString(returnValue, 2);
                    // binReturnValue holds the most significant bit first, so index j - i - 1
                    // reads bit i counted from the right.
                    for (int i = 0, j = binReturnValue.Length; i < j; i++)
                    {
                        if (binReturnValue[j - i - 1] == '1')
                        {
                            LogUtil.Logger.Info(String.Format("tpisysidsu.exe runs normally, the device {0} found.",
                                deviceElements[i].Type.ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // for debug
                    LogUtil.Logger.Error("tpisysidsu.exe runs normally, but failed to determine which device(s) were found. " +
                        "e:" + ex.Message);
                }
                return ret;
            }

            if (returnValue == 0)
            {
                LogUtil.Logger.Info("tpisysidsu.exe runs normally, the device(s) not found.");
                ret = false;
            }
            else
            {
                LogUtil.Logger.Info("tpisysidsu.exe occur an inner error.");
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Evaluate the result according to the return code of EnumCD.exe.
        /// </summary>
        /// <param name="type">type of optical drive, can be "CD-ROM", "CD-R", "CD-RW", "DVD-ROM", "DVD-R", "DVD-RAM", "BD-ROM", "BD-RW", "HD-DVD"</param>
        /// <param name="deviceName">device name of optical drive</param>
        /// <returns></returns>
        public static bool evalOpticalDrive(string[] type, string[] deviceName)
        {
            // Returns false only when both arrays are null or empty; otherwise EnumCD.exe is run
            // exactly once.
            if ((type == null || type.Length == 0) && (deviceName == null || deviceName.Length == 0))
            {
                return false;
            }

            string param = null;
            if (deviceName != null && deviceName.Length != 0)
            {
                // Non-empty device names are joined with commas; for example, "A" and "B" become
                // "A,B,".
                foreach (string deviceItem in deviceName)
                {
                    if (deviceItem != null && deviceItem.Length > 0)
                    {
                        param += deviceItem;
                        param += ',';
                    }
                }
            }

            int returnValue = int.MinValue;
            if (param != null && param.Length > 0)
            {
                // The trailing comma is removed and the list is quoted, giving the argument -n
                // "A,B". If every name was null or empty, param stays null and EnumCD.exe runs
                // with no arguments.
                param = param.Remove(param.Length - 1, 1);
                param = '"' + param + '"';
                returnValue = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "EnumCD.exe", "-n " + param);
            }
            else
            {
                returnValue = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "EnumCD.exe", null);
            }

            if (returnValue == int.MinValue)
            {
                LogUtil.Logger.Info("Return code of EnumCD is invalid.");
                return false;
            }

            int targetValue = 0;
            if (type != null && type.Length != 0)
            {
                // Each recognised type name ORs in its bit; unknown names add nothing, so a list
                // of only unknown names gives a mask of 0.
                int requestedTypeMask = 0;
                foreach (string typeItem in type)
                {
                    if (StringUtilities.Compare(typeItem, CD_ROM, true))
                    {
                        requestedTypeMask |= CD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, CD_R, true))
                    {
                        requestedTypeMask |= CD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, CD_RW, true))
                    {
                        requestedTypeMask |= CD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, DVD_ROM, true))
                    {
                        requestedTypeMask |= DVD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, DVD_R, true))
                    {
                        requestedTypeMask |= DVD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, DVD_RAM, true))
                    {
                        requestedTypeMask |= DVD_RAM_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, BD_ROM, true))
                    {
                        requestedTypeMask |= BD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, BD_RW, true))
                    {
                        requestedTypeMask |= BD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(typeItem, HD_DVD, true))
                    {
                        requestedTypeMask |= HD_DVD_BITMASK;
                    }
                }
                // targetValue keeps only the requested type bits of the return code.
                targetValue = returnValue & requestedTypeMask;
            }

            int countValue = 0;
            if (param != null && param.Length > 0)
            {
                // Bits 16 to 30 are read only when device names were passed.
                countValue = returnValue & 0x7FFF0000;
            }

            // Either part being non-zero gives true; for example, type DVD-ROM with return code
            // 0x00010008 keeps 0x8 in targetValue and 0x10000 in countValue. With names and no
            // types only the upper bits count, and with types and no names only the type bits do.
            if (targetValue == 0 && countValue == 0)
            {
                LogUtil.Logger.Info("Return code of EnumCD is false.");
                return false;
            }
            else
            {
                LogUtil.Logger.Info("Return code of EnumCD is true.");
                return true;
            }

        }
    }
}
