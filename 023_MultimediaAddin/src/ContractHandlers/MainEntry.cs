/*
 * Runs audio commands through an external command-line utility. Entry picks a handler by option
 * name, and only "audio" is mapped. ProcessAudio checks the first word of the parameter against
 * AudioInterface and builds the utility's arguments. ExecAudioCmdlineAtomic reads the utility's
 * path from the registry and runs it hidden, returning its exit code. Any failure along the way
 * yields -1.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MultimediaAddin.ContractHandlers
{

    class MainEntry
    {
        /// <summary>
        /// Keys are matched case-insensitively, so "NS" and "ns" pick the same feature; the value
        /// text is never used beyond proving the key exists.
        /// </summary>
        public static Dictionary<string, string> AudioInterface = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "bf","Beam forming" },
            {"ff","Far field pickup"},
            {"vr","Voice recognition"},
            {"fm","Fortemedia addon"},
            {"db","Dolby addon" },
            {"kn","Keyboard noise suppression" },
            {"ns","Noise suppression" },
            {"dm","Disable microphone effect" },
            {"ve","Voice effect" },
            {"ss","Speaker swap" },
            {"ess","External speaker swap" },
            { "pwr","Dolby power state" },
            { "eqhp","Headphone EQ" },
            { "eqspkr","Speaker EQ" },
            { "dps", "Dynamic Profile Supported"},
            {"ASCAP", "Smart Audio 4.0 check"}
        };

        public static int Entry(string option, string param)
        {
            int result = -1;

            Dictionary<string, Func<string, int>> mapping = new Dictionary<string, Func<string, int>>()
            {
                {"audio",ProcessAudio},
            };

            try
            {
                // An unknown option throws KeyNotFoundException, which is caught here so the
                // method returns -1.
                result = mapping[option].Invoke(param);
            }
            catch (Exception ex)
            {
                string output = string.Concat(ex.Message, Environment.NewLine, ex.StackTrace);
            }

            return result;
        }

        private static int ProcessAudio(string param)
        {
            // For example, "ns set 1" gives ["ns","set","1"] and runs the utility with "ns 1",
            // while "ns get" runs it with "ns". Unlike the feature key, "set" and "get" are
            // compared case-sensitively.
            var cli = param.Split(' ').ToList();
            int error = -1;

            try
            {
                // An unknown feature or a missing second word throws, and the catch below logs it
                // and returns -1.
                var result = AudioInterface[cli[0]];

                if (string.Compare(cli[1], "set") == 0)
                    if (cli.Count < 3)
                        error = -1;
                    else
                        error = ExecAudioCmdlineAtomic(cli[0] + " " + cli[2], true);
                else if (string.Compare(cli[1], "get") == 0)
                    error = ExecAudioCmdlineAtomic(cli[0], true);
                else
                {
                    LogUtil.Logger.Info("Error: Invalid command.");
                    error = -1;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Excepetion: " + ex.Message);
            }

            return error;

        }

        public static int ExecAudioCmdlineAtomic(string param, bool wait)
        {
            // Uses the 64-bit view on a 64-bit OS, so a 32-bit process still reads the 64-bit key.
            string ExecutableFilePath = GetString(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default, "SOFTWARE\\Evritra\\Audio\\Integrated", "CmdUtil");

            if (!String.IsNullOrEmpty(ExecutableFilePath))
                return MainEntry.HiddenExecuteSync(ExecutableFilePath, param, wait);

            return -1;
        }


        /// <summary>
        /// Returns an empty string when the key is absent or any error occurs, and null when the
        /// value is absent.
        /// </summary>
        public static string GetString(RegistryHive hive, RegistryView view, string keyPath, string name)
        {
            // value of the registry key  
            string str = string.Empty;

            try
            {
                // Opening the registry key  
                using (RegistryKey registry = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(keyPath))
                {
                    // check wether its null or not  
                    if (registry != null)
                    {
                        // Get the registry value   
                        // associated with the key  
                        str = (string)registry.GetValue(name);
                    }
                }
                // return the value  
            }
            catch (Exception ex)
            {
            }

            return str;
        }

        static int HiddenExecuteSync(string exe, string param, bool wait)
        {
            int iExitCode = 0;

            ProcessStartInfo proc = new ProcessStartInfo();

            proc.Arguments = param;
            // Quotes the path so that spaces in it are not taken as argument separators.
            proc.FileName = exe.StartsWith("\"") ? exe : "\"" + exe + "\"";
            proc.WindowStyle = ProcessWindowStyle.Hidden;

            try
            {
                Process process = Process.Start(proc);
                // When wait is false, the exit code is not read and 0 is returned.
                if (process != null && wait)
                {
                    process.WaitForExit();
                    iExitCode = process.ExitCode;
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                // A launch failure, such as a missing file, is reported as -1.
                iExitCode = -1;
            }

            return iExitCode;
        }
    }
}
