// Stand-in for Module1 of the OLED engine library dotnetClassLibraryExport (a vendor assembly, not
// in the tree), which 024_SpectrumCoreWrap calls to run the OLED panel's burn-in protection through
// the panel's native DLL. Its entry points have hidden names (aie, aia, ahv, ahw) that are kept as
// the callers write them; the feature and panel calls are named after what 024's accessor asks.
// No OLED panel is attached to this machine: the probe finds none and no panel id or BIOS header is
// read (Panels and BiosHeader stay empty unless a caller stands in for an attached panel). The
// dimmer settings the engine keeps are held, as the engine does, in ModeConfig.ini in the add-in's
// data folder, one line per feature: id=enabled|value|timer|trigger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace dotnetClassLibraryExport
{
    public static class Module1
    {
        private static readonly object SyncRoot = new object();

        public static List<string> Panels { get; } = new List<string>();

        public static string BiosHeader { get; set; } = string.Empty;

        public static List<string> AcceptedPanels { get; private set; } = new List<string>();

        public static string ConfigFile { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "Vantage", "AddinData", "PelvaTia", "ModeConfig.ini");

        /// <summary>
        /// Capability probe: the number of OLED panels the engine finds by itself; none here.
        /// </summary>
        public static int aie()
        {
            return 0;
        }

        /// <summary>
        /// Upgrade of settings kept by an older engine: there is none to take over here.
        /// </summary>
        public static bool aia()
        {
            return false;
        }

        /// <summary>
        /// Reset: every feature back to enabled, no trigger, no timer.
        /// </summary>
        public static void ahv()
        {
            lock (SyncRoot)
            {
                if (File.Exists(ConfigFile))
                {
                    File.Delete(ConfigFile);
                }
            }
        }

        /// <summary>
        /// Starts watching the panel; with no panel attached there is nothing to watch.
        /// </summary>
        public static void ahw()
        {
        }

        public static int GetFeature(SpectrumFeatureID id, out bool enabled, out string value, out int timer, out TriggerID trigger)
        {
            enabled = true;
            value = string.Empty;
            timer = 0;
            trigger = TriggerID.eT_None;
            lock (SyncRoot)
            {
                string[] fields;
                if (!Load().TryGetValue(id, out fields))
                {
                    return 0;
                }
                enabled = bool.Parse(fields[0]);
                value = fields[1];
                timer = int.Parse(fields[2]);
                trigger = (TriggerID)Enum.Parse(typeof(TriggerID), fields[3]);
                return 0;
            }
        }

        public static int SetFeature(SpectrumFeatureID id, bool enabled, string value, int timer, TriggerID trigger)
        {
            lock (SyncRoot)
            {
                Dictionary<SpectrumFeatureID, string[]> features = Load();
                features[id] = new[] { enabled.ToString(), value ?? string.Empty, timer.ToString(), trigger.ToString() };
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                File.WriteAllLines(ConfigFile, features.Select(f => f.Key + "=" + string.Join("|", f.Value)));
                return 0;
            }
        }

        public static List<string> GetPanelIds()
        {
            return new List<string>(Panels);
        }

        public static string GetBiosHeader()
        {
            return BiosHeader;
        }

        public static void SetPanelIds(List<string> panelIds)
        {
            AcceptedPanels = new List<string>(panelIds);
        }

        private static Dictionary<SpectrumFeatureID, string[]> Load()
        {
            var features = new Dictionary<SpectrumFeatureID, string[]>();
            if (File.Exists(ConfigFile))
            {
                foreach (string line in File.ReadAllLines(ConfigFile))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        features[(SpectrumFeatureID)Enum.Parse(typeof(SpectrumFeatureID), line.Substring(0, split))] = line.Substring(split + 1).Split('|');
                    }
                }
            }
            return features;
        }
    }
}
