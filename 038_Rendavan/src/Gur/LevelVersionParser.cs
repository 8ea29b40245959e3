/*
 * Matches lowercased patterns against values for software levels, version ranges, supported
 * systems and OS languages, each as a static method that returns a bool and logs its inputs or
 * result. Level and supported-system patterns use "*" as a prefix, suffix or contains wildcard.
 * Versions are compared as System.Version bounds around a "^". The methods share no state, so they
 * can be called in any order. Main runs the supported-system matcher on sample strings and prints
 * the results to the console.
 */
using System;
using Evritra.VantageService.Utilities;

namespace Rendavan.Gur
{
    public class LevelVersionParser
    {
        /// <summary>
        /// Matching ignores case because both strings are lowercased first. A null argument is
        /// treated as an empty string, and two empty strings return false.
        /// </summary>
        public static bool parseLevel(string pattern, string val)
        {
            pattern = pattern?.ToLower();
            val = val?.ToLower();

            string wildcard = "*";
            // when they are null
            if (pattern == null)
            {
                pattern = "";
            }
            if (val == null)
            {
                val = "";
            }

            LogUtil.Logger.Info("Pattern Received: '" + pattern + "', Value Received: '" + val + "'");

            // compare
            var result = false;
            if (val.Equals("") && pattern.Equals(""))
            {
                return result;
            }
            // contain  *abc*
            else if (pattern.StartsWith(wildcard) && pattern.EndsWith(wildcard))
            {
                // filterLength is the length of the text between the two stars. For "*ab*" it is
                // 2, giving filter "ab". A lone "*" gives filterLength = 0 and an empty filter,
                // which matches any value.
                int filterLength = 0;
                if (pattern.Length - 2 >= 0)
                {
                    filterLength = pattern.Length - 2;
                }

                var filter = pattern.Substring(1, filterLength);
                var maxOffset = val.Length - filterLength;
                // Slides a window of the filter's length over the value. For pattern "*ab*" and
                // value "xaby", maxOffset is 4 - 2 = 2, and the match is found at offset 1. If the
                // value is shorter than the filter, maxOffset is negative, the loop never runs,
                // and the result stays false.
                for (int offset = 0; offset <= maxOffset; ++offset)
                {
                    if (filter.Equals(val.Substring(offset, filter.Length)))
                    {
                        result = true;
                        // Setting the offset past maxOffset ends the loop after the first hit.
                        offset = maxOffset + 1;
                    }
                }
            }
            //ends with
            else if (pattern.EndsWith(wildcard))
            {
                var s = pattern.Length - 1;
                var pattern_temp = pattern.Substring(0, s);
                // win8* needs to match win8 / win8.sp1 / win8.sp2
                if (pattern == "win8*")
                {
                    if (val == "win8" || val.StartsWith("win8.sp"))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (pattern == "win81*")
                {
                    if (val == "win81" || val.StartsWith("win81.sp"))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (pattern == "win10*")
                {
                    if (val == "win10" || val.StartsWith("win10.sp"))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (val.StartsWith(pattern_temp))
                {
                    result = true;
                }
                else if (pattern.EndsWith("." + wildcard) && !result)
                {
                    LogUtil.Logger.Info("Level Parser second check!!!");
                    // ends with "."
                    if (val.StartsWith(pattern_temp.Substring(0, pattern_temp.Length - 1)))
                    {
                        result = true;
                    }
                }
            }
            // starts with
            else if (pattern.StartsWith(wildcard))
            {
                // For "*abc", s is 3 and Substring(1, 3) is "abc", so any value ending in "abc"
                // matches.
                var s = pattern.Length - 1;
                var pattern_temp = pattern.Substring(1, s);
                if (val.EndsWith(pattern_temp))
                {
                    result = true;
                }
            }
            // When it is not special, return equally.
            else
            {
                // compare
                result = val.Equals(pattern);
            }

            LogUtil.Logger.Info("Comparation Result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Both strings are lowercased and logged. The value is compared as a Version with the
        /// bounds of the pattern. A null argument throws at ToLower.
        /// </summary>
        public static bool parseVersion(string pattern, string val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();

            LogUtil.Logger.Info("Pattern Received: '" + pattern + "', Value Received: '" + val + "'");
            // "a^b" accepts a <= val <= b, "a^" val >= a, "^b" val <= b, and a plain pattern only itself.
            var caret = pattern.IndexOf('^');
            // With no caret, low and high both hold the whole pattern, so only an equal version
            // passes. Trim lets spaces around the caret through, as in "2.01.2 ^ 2.643".
            var low = (caret < 0 ? pattern : pattern.Substring(0, caret)).Trim();
            var high = (caret < 0 ? pattern : pattern.Substring(caret + 1)).Trim();
            // Version compares components as numbers, so "2.01" equals "2.1". An unspecified
            // component counts as lower than 0, so "1.2" is less than "1.2.0".
            var version = new Version(val);
            // An empty bound is skipped. For pattern "1.2^1.5" and value "1.3", 1.3 >= 1.2 and 1.3
            // <= 1.5, so the result is true.
            var result = (low.Length == 0 || version.CompareTo(new Version(low)) >= 0) && (high.Length == 0 || version.CompareTo(new Version(high)) <= 0);
            LogUtil.Logger.Info("Pattern: '" + pattern + "', Value: '" + val + "' Compare Result: " + result);
            return result;
        }



        // check the symbol "*", the "*" for Version/Level can only be the last symbol, therefore its function is obvious.
        // but for SupportedSystems, the "*" can be anywhere, while Win8*-Win10 means the system is future win 13 or others not win8 too.
        public static bool parseSypportedSystems(string pattern, string val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();

            var result = false;
            try
            {
                // Only the first "*" is treated as the wildcard. Any later star is compared as a
                // literal character.
                var i = pattern.IndexOf('*');

                if (validateSystem(pattern) && validateSystem(val))
                {
                    if (i == -1)
                    {
                        // With no star, the pattern is a prefix. "1234567" matches "12345678" but
                        // not "123".
                        result = val.StartsWith(pattern);
                        LogUtil.Logger.Info("\nPattern: " + pattern + "\nValue:   " + val + "\nNo * result:  " + result.ToString());
                    }
                    else if (pattern.EndsWith("*"))
                    {
                        result = val.StartsWith(pattern.Substring(0, pattern.Length - 1));
                        LogUtil.Logger.Info("\nPattern: " + pattern + "\nValue:   " + val + "\nEndsWith * result:  " + result.ToString());
                    }
                    else
                    {
                        Console.WriteLine(pattern + " = " + i + "\nSubString: " + pattern.Substring(0, i) + "\nValue: " + val);
                        // The text before the star must start the value and the text after it must
                        // end the value. "1234*67" accepts "1234A67" and "1234567" but not
                        // "123456". The two parts are tested separately, so they may overlap:
                        // "12*23" accepts "123".
                        result = val.StartsWith(pattern.Substring(0, i)) && val.EndsWith(pattern.Substring(i + 1, pattern.Length - (i + 1)));
                        LogUtil.Logger.Info("\nPattern: " + pattern + "\nValue:   " + val + "\nContain * result:  " + result.ToString());
                    }
                }
            }
            catch (Exception Ex)
            {
                LogUtil.Logger.Error("Exception Catch, e:" + Ex.Message);
                System.Console.WriteLine(Ex.StackTrace);
            }




            return result;
        }


        /// <summary>
        /// Case is ignored. A lone "*" accepts every language, and any other pattern must equal the
        /// value exactly.
        /// </summary>
        public static bool parseOsLang(string pattern, string val)
        {
            pattern = pattern.ToLower();
            val = val.ToLower();

            bool res = false;

            if (null == pattern || null == val)
            {
                throw new NullReferenceException("Null values are not valid");
            }
            if (pattern.Equals("*"))
            {
                res = true;
            }
            else
            {
                res = pattern.Equals(val);
            }

            LogUtil.Logger.Info("Parsing OSLang. Pattern: " + pattern + " Value: " + val + " Result: " + res.ToString());
            return res;
        }

        // examination for supportedSystems.
        private static bool validateSystem(string val)
        {
            return true;
        }

        /// <summary>
        /// Only the supported-system matcher's output is printed. The first values given to p, v1
        /// to v5 and c1 are replaced before any call uses them.
        /// </summary>
        public static void Main(string[] args)
        {
            // test the "*" position
            string p  = "*";
            p = "2.01.111.4";
            string v1 = "2.01.111.3";
            string v2 = "2.01.211.3";
            string v3 = "2.01.111.4";
            string v4 = "2.02.111.2";
            string v5 = "3.02.111.2";
            string c1 = "2.02.111";
            
            // SupportedSystems
            Console.WriteLine("SupportedSystem Parser Test");
            p = "1234567";
            v1 = "123";
            v2 = "1234567";
            v3 = "12345678";
            v4 = "123A567";
            v5 = "1234";
            // Each call is made twice with the arguments swapped, showing that the pattern side
            // decides the match.
            Console.WriteLine("No *:\n" + parseSypportedSystems(p, v1) + ", " + parseSypportedSystems(p, v2) + ", " + parseSypportedSystems(p, v3) + ", " + parseSypportedSystems(p, v4) + ", " + parseSypportedSystems(p, v5) + "\n"
                                    + parseSypportedSystems(v1, p) + ", " + parseSypportedSystems(v2, p) + ", " + parseSypportedSystems(v3, p) + ", " + parseSypportedSystems(v4, p) + ", " + parseSypportedSystems(v5,p));

            p = "1234*";
            var pp = "12345*";
            var ppp = "123456*";
            v1 = "1234";
            v2 = "12345";
            v3 = "123456";
            v4 = "1234567";
            v5 = "1234A643";
            
            Console.WriteLine("EndsWith *:\n" + parseSypportedSystems(p, v1) + ", " + parseSypportedSystems(p, v2) + ", " + parseSypportedSystems(p, v3) + ", " + parseSypportedSystems(p, v4) + ", " + parseSypportedSystems(p, v5) + "\n"
                                                + parseSypportedSystems(pp, v1) + ", " + parseSypportedSystems(pp, v2) + ", " + parseSypportedSystems(pp, v3) + ", " + parseSypportedSystems(pp, v4) + ", " + parseSypportedSystems(pp, v5) + "\n"
                                                + parseSypportedSystems(ppp, v1) + ", " + parseSypportedSystems(ppp, v2) + ", " + parseSypportedSystems(ppp, v3) + ", " + parseSypportedSystems(ppp, v4) + ", " + parseSypportedSystems(ppp, v5));
            
            p = "1234*67";
            pp = "12345*7";
            v1 = "1234A67";
            v2 = "12345";
            v3 = "123456";
            v4 = "1234567";
            v5 = "1234AB7";
            c1 = "1234A643";

            Console.WriteLine("Contain *:\n" + parseSypportedSystems(p, v1) + ", " + parseSypportedSystems(p, v2) + ", " + parseSypportedSystems(p, v3) + ", " + parseSypportedSystems(p, v4) + ", " + parseSypportedSystems(p, v5) + ", " + parseSypportedSystems(p, c1) + "\n"
                                 + parseSypportedSystems(pp, v1) + ", " + parseSypportedSystems(pp, v2) + ", " + parseSypportedSystems(pp, v3) + ", " + parseSypportedSystems(pp, v4) + ", " + parseSypportedSystems(pp, v5) + ", " + parseSypportedSystems(pp, c1));




            // The result of this call is not printed. Console.ReadLine keeps the console open
            // until Enter is pressed.
            parseVersion("2.01.2 ^ 2.643", "2.1.5b0");
            Console.ReadLine();

        }
    }
}
