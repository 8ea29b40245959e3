/*
 * Answers network questions by running netsh and parsing its text output, and uses the Network
 * List Manager COM object for the network category. StartNetworkProcess runs one netsh query for
 * Wi-Fi and one for the interface named "Ethernet", and stores state lines and profile names in
 * four fields. Each public check refreshes those fields first, and GetConnectedNetwork returns the
 * profile left by the check it has just run. The fields are shared without locking.
 */
using Evritra.VantageService.Utilities.LogUtil;
using NETWORKLIST;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace BrivoRix.ContractHandlers.Shield
{
    public class NetworkManager : INetworkManager
    {
        /// <summary>
        /// The fields start empty. If a refresh throws part way, the fields not yet reassigned keep
        /// their older values.
        /// </summary>
        private string _lanProfile = string.Empty;
        private string _wlanProfile = string.Empty;
        private string _lanState = string.Empty;
        private string _wlanState = string.Empty;

        public bool IsNetworkSecure(string ssid)
        {
            using (var process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                Arguments = $"wlan show profile name=\"{EscapeArgument(ssid)}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Environment.SystemDirectory
            }))
            {
                if (process == null)
                {
                    return false;
                }

                // Output is read to the end before WaitForExit so that netsh cannot block on a
                // full pipe. A missing process or a nonzero exit counts as not secure.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    return false;
                }
                // Takes the value of a line such as "Authentication : WPA2-Personal", which gives
                // "WPA2-Personal". With no such line the network is treated as Open.
                var authenticationMatch = Regex.Match(output, @"^\s*Authentication\s*:\s*(.+)$", RegexOptions.Multiline);
                var authentication = authenticationMatch.Success ? authenticationMatch.Groups[1].Value.Trim() : "Open";
                // Only Open, in any letter case, counts as insecure; any other authentication
                // value returns true.
                if (String.Compare(authentication, "Open", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsPublicNetwork()
        {
            try
            {
                // If no network is detected this is empty, and every name contains the empty
                // string, so any connected public network then makes the result true.
                var networkProfile = GetConnectedNetwork();

                var networkListManager = (NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
                // Matching is by substring, so a profile "Home" also matches a network named "Home
                // 2".
                return networkListManager
                       .GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED)
                       .Cast<INetwork>().Where(network => network.GetName().Contains(networkProfile))
                       .Select(network => network.GetCategory())
                       .Any(cat => cat == NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PUBLIC);
            }

            catch (Exception ex)
            {
                Logger.Error("exception at gettting public network method - " + ex.Message);
                return false;
            }
        }

        public bool IsConnectedToWifi()
        {
            try
            {
                StartNetworkProcess();
                Logger.Debug("wlanstate - " + _wlanState);
                Logger.Debug("lanstate - " + _lanState);
                // Counts as Wi-Fi whenever the Wi-Fi adapter is not disconnected, whatever the
                // Ethernet state.
                return !_wlanState.ToLower().Contains("disconnected");
            }
            catch (Exception ex)
            {
                Logger.Error("exception at IsConnectedToWifi method - " + ex.Message);
                return false;
            }
        }

        public bool IsNetworkAvailable()
        {
            try
            {
                StartNetworkProcess();
                Logger.Debug("wlanstate - " + _wlanState);
                Logger.Debug("lanstate - " + _lanState);
                // True when either state line lacks "disconnected". For example, Wi-Fi "State :
                // disconnected" with Ethernet "Connect state: Connected" gives true, and a missing
                // line defaults to "disconnected".
                return !_wlanState.ToLower().Contains("disconnected") || !_lanState.ToLower().Contains("disconnected");
            }
            catch (Exception ex)
            {
                Logger.Error("exception at IsNetworkAvailable method - " + ex.Message);
                return false;
            }
        }

        public string GetConnectedNetwork()
        {
            // Wi-Fi wins over Ethernet. Each check reruns both netsh queries, and the profile
            // returned is the one stored by the latest refresh.
            if (IsConnectedToWifi())
            {
                return _wlanProfile;
            }
            else if (IsConnectedToEthernet())
            {
                return _lanProfile;
            }
            return string.Empty;
        }

        private static string EscapeArgument(string value)
        {
            // Doubles the backslashes in front of a quote and escapes the quote, following Windows
            // argument parsing, so a\"b becomes a\\\"b. Null becomes empty.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so that they do not escape the closing quote the
            // caller adds: net\ becomes net\\.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        private bool IsConnectedToEthernet()
        {
            try
            {
                StartNetworkProcess();
                // Ethernet counts only when Wi-Fi is disconnected and the Ethernet line is not.
                return _wlanState.ToLower().Contains("disconnected") && !_lanState.ToLower().Contains("disconnected");
            }
            catch (Exception ex)
            {
                Logger.Error("exception at IsConnectedToEthernet method - " + ex.Message);
                return false;
            }
        }

        private void StartNetworkProcess()
        {
            try
            {
                var wLanProcessResult = ReadOutputLines(StartWLanProcess());
                var lanProcessResult = ReadOutputLines(StartLanProcess());
                _lanState = lanProcessResult?.FirstOrDefault(l => l.ToLower().Contains("connect state")) ?? "disconnected";
                // A missing output or a missing matching line makes either state "disconnected".
                // The Wi-Fi state is the first line containing "state", compared without regard to
                // case.
                _wlanState = wLanProcessResult?.FirstOrDefault(l => l.ToLower().Contains("state")) ?? "disconnected";
                // Lines are matched on "ssid" without regard to case, which would also match
                // "BSSID", so those lines are excluded.
                var wlanProfile = wLanProcessResult?.FirstOrDefault(l => l.ToLower().Contains("ssid") && !l.ToLower().Contains("bssid"));
                // Everything after the first colon is taken, so an SSID that contains a colon is
                // kept whole.
                _wlanProfile = wlanProfile == null ? string.Empty : wlanProfile.Split(new string[] { ":" }, 2, StringSplitOptions.RemoveEmptyEntries)[1].TrimStart();
                var lanProfile = lanProcessResult?.FirstOrDefault(l => l.ToLower().Contains("ssid") && !l.ToLower().Contains("bssid"));
                // Unlike the Wi-Fi split, only the text between the first and second colon is
                // kept, so "SSID : a:b" gives "a". A line with nothing after its colon leaves a
                // single entry, so [1] throws and the catch below logs it.
                _lanProfile = lanProfile == null ? string.Empty : lanProfile.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1].TrimStart();
            }
            catch (Exception ex)
            {
                Logger.Error("exception at StartNetworkProcess method - " + ex.Message);
            }
        }

        private static string[] ReadOutputLines(Process process)
        {
            using (process)
            {
                // Disposes the process after reading it; a null process yields null.
                return process?.StandardOutput.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private Process StartWLanProcess()
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = Environment.SystemDirectory + "\\netsh.exe",
                    Arguments = "wlan show interfaces ",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            // The caller takes ownership of the started process. Start throws if netsh cannot be
            // launched, and StartNetworkProcess catches that.
            process.Start();

            return process;
        }

        private Process StartLanProcess()
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = Environment.SystemDirectory + "\\netsh.exe",
                    Arguments = "interface show interface name=\"Ethernet\" ",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            process.Start();

            return process;
        }
    }
}
