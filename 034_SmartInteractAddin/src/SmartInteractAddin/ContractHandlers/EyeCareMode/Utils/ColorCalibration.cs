/*
 * Reads and writes display gamma ramps through GDI to shift the screen's color temperature between
 * 1200 K and 12000 K in 100 K steps. Kelvintable gives per-channel multipliers for each
 * temperature, and Rgbtable maps packed multipliers back to a temperature. UpdateTemplate first
 * reads each display's current ramp and divides it, by 256 or by the multipliers of a given
 * temperature, to get a base template and the temperature it carries. SetGamma then multiplies
 * that template by new multipliers, stepping 100 K at a time. CheckCTChanged and
 * SetColorTemperature run one at a time under _setLock because both rebuild the shared
 * _rampTemplate and _infos, while a base template of the first display is kept in the registry so
 * GetColorTemperature can recover multipliers later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    internal class ColorCalibration
    {
        /// <summary>
        /// Reverse of Kelvintable: each key is a temperature's three multipliers packed as r | g
        /// &lt;&lt; 8 | b &lt;&lt; 16, the way RGBToTemperatureColor builds it. For 3000 K the
        /// multipliers 255, 180, 107 give 255 + 46080 + 7012352 = 7058687, the key that maps to
        /// 3000. The 6500 key packs 256 in each channel: 256 + 65536 + 16777216 = 16843008.
        /// </summary>
        public Dictionary<uint, int> Rgbtable = new Dictionary<uint, int>
        {
            { 21503, 1200 },
            { 24063, 1300 },
            { 26111, 1400 },
            { 28159, 1500 },
            { 29695, 1600 },
            { 31231, 1700 },
            { 32511, 1800 },
            { 33791, 1900 },
            { 1215231, 2000 },
            { 2199295, 2100 },
            { 2921471, 2200 },
            { 3578111, 2300 },
            { 4169215, 2400 },
            { 4760063, 2500 },
            { 5219839, 2600 },
            { 5745151, 2700 },
            { 6204927, 2800 },
            { 6664703, 2900 },
            { 7058687, 3000 },
            { 7518463, 3100 },
            { 7912447, 3200 },
            { 8306431, 3300 },
            { 8700415, 3400 },
            { 9028863, 3500 },
            { 9422847, 3600 },
            { 9751039, 3700 },
            { 10079487, 3800 },
            { 10473215, 3900 },
            { 10736127, 4000 },
            { 11064319, 4100 },
            { 11392511, 4200 },
            { 11655167, 4300 },
            { 11983359, 4400 },
            { 12246015, 4500 },
            { 12508671, 4600 },
            { 12771327, 4700 },
            { 13033983, 4800 },
            { 13296639, 4900 },
            { 13559039, 5000 },
            { 13821695, 5100 },
            { 14018815, 5200 },
            { 14281215, 5300 },
            { 14478335, 5400 },
            { 14740735, 5500 },
            { 14937855, 5600 },
            { 15134719, 5700 },
            { 15331583, 5800 },
            { 15528703, 5900 },
            { 15725567, 6000 },
            { 15922431, 6100 },
            { 16119295, 6200 },
            { 16250623, 6300 },
            { 16513279, 6400 },
            { 16843008, 6500 },
            { 16775678, 6600 },
            { 16775164, 6700 },
            { 16774905, 6800 },
            { 16774647, 6900 },
            { 16774133, 7000 },
            { 16773875, 7100 },
            { 16773616, 7200 },
            { 16773359, 7300 },
            { 16773101, 7400 },
            { 16772843, 7500 },
            { 16772585, 7600 },
            { 16772327, 7700 },
            { 16772070, 7800 },
            { 16771812, 7900 },
            { 16771555, 8000 },
            { 16771297, 8100 },
            { 16771040, 8200 },
            { 16770782, 8300 },
            { 16770781, 8400 },
            { 16770524, 8500 },
            { 16770522, 8600 },
            { 16770009, 8700 },
            { 16770008, 8800 },
            { 16769751, 8900 },
            { 16769494, 9000 },
            { 16769492, 9100 },
            { 16769235, 9200 },
            { 16768978, 9300 },
            { 16768977, 9400 },
            { 16768720, 9500 },
            { 16768719, 9600 },
            { 16768463, 9700 },
            { 16768206, 9800 },
            { 16768205, 9900 },
            { 16767695, 10000 },
            { 16767439, 10100 },
            { 16767438, 10200 },
            { 16767437, 10300 },
            { 16767180, 10400 },
            { 16767179, 10500 },
            { 16767178, 10600 },
            { 16766922, 10700 },
            { 16766921, 10800 },
            { 16766665, 10900 },
            { 16766664, 11000 },
            { 16766408, 11100 },
            { 16766407, 11200 },
            { 16766151, 11300 },
            { 16766150, 11400 },
            { 16765894, 11500 },
            { 16765893, 11600 },
            { 16765637, 11700 },
            { 16765636, 11800 },
            { 16765635, 11900 },
            { 16765379, 12000 }
        };

        /// <summary>
        /// Per-channel multipliers for each temperature in 100 K steps from 1200 to 12000. SetGamma
        /// multiplies base ramp entries by these, and UpdateEachMonitorGammaTemp divides a live
        /// ramp by them to get the base back. Temperatures that are not keys here fall back to 256
        /// per channel in TemperatureColorToRGB.
        /// </summary>
        public Dictionary<int, ushort[]> Kelvintable = new Dictionary<int, ushort[]>
        {
            { 1200, new ushort[] { 255, 83, 0 } },
            { 1300, new ushort[] { 255, 93, 0 } },
            { 1400, new ushort[] { 255, 101, 0 } },
            { 1500, new ushort[] { 255, 109, 0 } },
            { 1600, new ushort[] { 255, 115, 0 } },
            { 1700, new ushort[] { 255, 121, 0 } },
            { 1800, new ushort[] { 255, 126, 0 } },
            { 1900, new ushort[] { 255, 131, 0 } },
            { 2000, new ushort[] { 255, 138, 18 } },
            { 2100, new ushort[] { 255, 142, 33 } },
            { 2200, new ushort[] { 255, 147, 44 } },
            { 2300, new ushort[] { 255, 152, 54 } },
            { 2400, new ushort[] { 255, 157, 63 } },
            { 2500, new ushort[] { 255, 161, 72 } },
            { 2600, new ushort[] { 255, 165, 79 } },
            { 2700, new ushort[] { 255, 169, 87 } },
            { 2800, new ushort[] { 255, 173, 94 } },
            { 2900, new ushort[] { 255, 177, 101 } },
            { 3000, new ushort[] { 255, 180, 107 } },
            { 3100, new ushort[] { 255, 184, 114 } },
            { 3200, new ushort[] { 255, 187, 120 } },
            { 3300, new ushort[] { 255, 190, 126 } },
            { 3400, new ushort[] { 255, 193, 132 } },
            { 3500, new ushort[] { 255, 196, 137 } },
            { 3600, new ushort[] { 255, 199, 143 } },
            { 3700, new ushort[] { 255, 201, 148 } },
            { 3800, new ushort[] { 255, 204, 153 } },
            { 3900, new ushort[] { 255, 206, 159 } },
            { 4000, new ushort[] { 255, 209, 163 } },
            { 4100, new ushort[] { 255, 211, 168 } },
            { 4200, new ushort[] { 255, 213, 173 } },
            { 4300, new ushort[] { 255, 215, 177 } },
            { 4400, new ushort[] { 255, 217, 182 } },
            { 4500, new ushort[] { 255, 219, 186 } },
            { 4600, new ushort[] { 255, 221, 190 } },
            { 4700, new ushort[] { 255, 223, 194 } },
            { 4800, new ushort[] { 255, 225, 198 } },
            { 4900, new ushort[] { 255, 227, 202 } },
            { 5000, new ushort[] { 255, 228, 206 } },
            { 5100, new ushort[] { 255, 230, 210 } },
            { 5200, new ushort[] { 255, 232, 213 } },
            { 5300, new ushort[] { 255, 233, 217 } },
            { 5400, new ushort[] { 255, 235, 220 } },
            { 5500, new ushort[] { 255, 236, 224 } },
            { 5600, new ushort[] { 255, 238, 227 } },
            { 5700, new ushort[] { 255, 239, 230 } },
            { 5800, new ushort[] { 255, 240, 233 } },
            { 5900, new ushort[] { 255, 242, 236 } },
            { 6000, new ushort[] { 255, 243, 239 } },
            { 6100, new ushort[] { 255, 244, 242 } },
            { 6200, new ushort[] { 255, 245, 245 } },
            { 6300, new ushort[] { 255, 246, 247 } },
            { 6400, new ushort[] { 255, 248, 251 } },
            // Default D65
            { 6500, new ushort[] { 256, 256, 256 } },
            { 6600, new ushort[] { 254, 249, 255 } },
            { 6700, new ushort[] { 252, 247, 255 } },
            { 6800, new ushort[] { 249, 246, 255 } },
            { 6900, new ushort[] { 247, 245, 255 } },
            { 7000, new ushort[] { 245, 243, 255 } },
            { 7100, new ushort[] { 243, 242, 255 } },
            { 7200, new ushort[] { 240, 241, 255 } },
            { 7300, new ushort[] { 239, 240, 255 } },
            { 7400, new ushort[] { 237, 239, 255 } },
            { 7500, new ushort[] { 235, 238, 255 } },
            { 7600, new ushort[] { 233, 237, 255 } },
            { 7700, new ushort[] { 231, 236, 255 } },
            { 7800, new ushort[] { 230, 235, 255 } },
            { 7900, new ushort[] { 228, 234, 255 } },
            { 8000, new ushort[] { 227, 233, 255 } },
            { 8100, new ushort[] { 225, 232, 255 } },
            { 8200, new ushort[] { 224, 231, 255 } },
            { 8300, new ushort[] { 222, 230, 255 } },
            { 8400, new ushort[] { 221, 230, 255 } },
            { 8500, new ushort[] { 220, 229, 255 } },
            { 8600, new ushort[] { 218, 229, 255 } },
            { 8700, new ushort[] { 217, 227, 255 } },
            { 8800, new ushort[] { 216, 227, 255 } },
            { 8900, new ushort[] { 215, 226, 255 } },
            { 9000, new ushort[] { 214, 225, 255 } },
            { 9100, new ushort[] { 212, 225, 255 } },
            { 9200, new ushort[] { 211, 224, 255 } },
            { 9300, new ushort[] { 210, 223, 255 } },
            { 9400, new ushort[] { 209, 223, 255 } },
            { 9500, new ushort[] { 208, 222, 255 } },
            { 9600, new ushort[] { 207, 222, 255 } },
            { 9700, new ushort[] { 207, 221, 255 } },
            { 9800, new ushort[] { 206, 220, 255 } },
            { 9900, new ushort[] { 205, 220, 255 } },
            { 10000, new ushort[] { 207, 218, 255 } },
            { 10100, new ushort[] { 207, 217, 255 } },
            { 10200, new ushort[] { 206, 217, 255 } },
            { 10300, new ushort[] { 205, 217, 255 } },
            { 10400, new ushort[] { 204, 216, 255 } },
            { 10500, new ushort[] { 203, 216, 255 } },
            { 10600, new ushort[] { 202, 216, 255 } },
            { 10700, new ushort[] { 202, 215, 255 } },
            { 10800, new ushort[] { 201, 215, 255 } },
            { 10900, new ushort[] { 201, 214, 255 } },
            { 11000, new ushort[] { 200, 214, 255 } },
            { 11100, new ushort[] { 200, 213, 255 } },
            { 11200, new ushort[] { 199, 213, 255 } },
            { 11300, new ushort[] { 199, 212, 255 } },
            { 11400, new ushort[] { 198, 212, 255 } },
            { 11500, new ushort[] { 198, 211, 255 } },
            { 11600, new ushort[] { 197, 211, 255 } },
            { 11700, new ushort[] { 197, 210, 255 } },
            { 11800, new ushort[] { 196, 210, 255 } },
            { 11900, new ushort[] { 195, 210, 255 } },
            { 12000, new ushort[] { 195, 209, 255 } }
        };

        /// <summary>
        /// Per-user registry key holding the RampTemplate value that GetGamma writes and the
        /// constructor reads back.
        /// </summary>
        private static string addinRegPath = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ECM";
        /// <summary>
        /// Serializes CheckCTChanged and SetColorTemperature, which both rebuild _rampTemplate and
        /// _infos and open display DCs; it is created at the end of the constructor.
        /// </summary>
        object _setLock = null;
        /// <summary>
        /// Base ramp of the first display, used by GetGamma to turn a live ramp entry back into
        /// multipliers. It stays all zeros until it is loaded from the registry or captured from a
        /// ramp whose first entries are multiples of 256.
        /// </summary>
        RAMP _rampTemplateGet;
        /// <summary>
        /// Base ramp per device name ("All" when there is at most one display), rebuilt by each
        /// UpdateTemplate call. A display has an entry only when its live ramp could be divided
        /// out.
        /// </summary>
        Dictionary<string, RAMP> _rampTemplate = null;
        /// <summary>
        /// One entry per display from the last UpdateTemplate call, holding its DC and detected
        /// temperature. An entry is added even when no template was found.
        /// </summary>
        List<MonitorInfo> _infos = null;

        public ColorCalibration()
        {
            // Each channel gets 256 entries so the arrays match the fixed 256-element marshaling
            // of RAMP.
            _rampTemplateGet = new RAMP();
            _rampTemplateGet.Red = new ushort[256];
            _rampTemplateGet.Green = new ushort[256];
            _rampTemplateGet.Blue = new ushort[256];
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey(addinRegPath, false))
            {
                if (software != null)
                {
                    object val = software.GetValue("RampTemplate");
                    if (val != null)
                    {
                        // The saved value holds 256 records of 6 bytes each: red, green and blue
                        // as UInt16 in BitConverter's byte order. It must therefore be at least
                        // 1536 bytes, and GetGamma writes it in the same layout.
                        byte[] buf = (byte[])val;
                        for (int i = 0; i < 256; i++)
                        {
                            _rampTemplateGet.Red[i] = BitConverter.ToUInt16(buf, i * 6);
                            _rampTemplateGet.Green[i] = BitConverter.ToUInt16(buf, i * 6 + 2);
                            _rampTemplateGet.Blue[i] = BitConverter.ToUInt16(buf, i * 6 + 4);
                        }
                    }
                    software.Close();
                }
            }
            _setLock = new object();
        }
        /// <summary>
        /// Returns true when any display's current ramp does not correspond to ct. UpdateTemplate
        /// with bSet false reads every ramp and releases each DC at once, so only OldCT is used
        /// here. A display whose ramp is neither all multiples of 256 nor divisible by ct's
        /// multipliers keeps OldCT 6500, so it counts as changed for any ct other than 6500.
        /// </summary>
        public bool CheckCTChanged(int ct)
        {
            bool bChange = false;
            lock (_setLock)
            {
                UpdateTemplate(ct, false);

                foreach (var item in _infos)
                {
                    if (item.OldCT != ct)
                    {
                        bChange = true;
                        break;
                    }
                }
            }
            return bChange;
        }

        /// <summary>
        /// Moves every display from oldTempKelvin to tempKelvin with one task per display, and
        /// waits for all of them. Both values are clamped to 1200-12000 and rounded up to a
        /// multiple of 100 so they are Kelvintable keys.
        /// </summary>
        public void SetColorTemperature(int tempKelvin, int oldTempKelvin, int delay)
        {
            lock (_setLock)
            {
                try
                {
                    if (tempKelvin > 12000)
                    {
                        tempKelvin = 12000;
                    }
                    else if (tempKelvin < 1200)
                    {
                        tempKelvin = 1200;
                    }
                    if (oldTempKelvin > 12000)
                    {
                        oldTempKelvin = 12000;
                    }
                    else if (oldTempKelvin < 1200)
                    {
                        oldTempKelvin = 1200;
                    }
                    // Example: 6550 / 100 = 65.5, its ceiling is 66, giving 6600; 6500 stays 6500.
                    tempKelvin = (int)(Math.Ceiling(Convert.ToDouble(tempKelvin) / 100) * 100);
                    oldTempKelvin = (int)(Math.Ceiling(Convert.ToDouble(oldTempKelvin) / 100) * 100);

                    // The default bSet keeps each display's DC open. SetGamma releases it after
                    // writing, so the DCs in _infos serve only this call.
                    UpdateTemplate(oldTempKelvin);
                    Task[] taskArray = new Task[_infos.Count];
                    int i = 0;
                    foreach (var info in _infos)
                    {
                        // Each foreach iteration has its own info, so each task gets its own
                        // display's MonitorInfo copy.
                        taskArray[i++] = Task.Factory.StartNew(() => SetGamma(info, tempKelvin, delay));
                    }
                    // SetGamma catches its own exceptions, so this returns once every display has
                    // finished stepping. With delay 1 that takes about 200 ms per 100 K step.
                    Task.WaitAll(taskArray);
                }
                catch (Exception e)
                {
                    Logger.Error("SetColorTemperature Exception: " + e.Message);
                }
            }
        }

        /*Range: 1200-12000 default:6500*/
        public double GetColorTemperature(bool bUpdateTemp = true)
        {
            // These stay 0, 0, 0 if GetGamma finds no usable entry, which passes the
            // multiple-of-256 test below and yields 6500.
            ushort r = 0, g = 0, b = 0;
            GetGamma(ref r, ref g, ref b, bUpdateTemp);

            double tempKelvinRet = 0;
            // Multipliers of 0 or 256 in each channel mean an unshifted ramp, reported as 6500.
            if (((r % 256) == 0) && ((g % 256) == 0) && ((b % 256) == 0))
            {
                tempKelvinRet = 6500;
            }
            else
            {
                tempKelvinRet = RGBToTemperatureColor(r, g, b);
                tempKelvinRet = Math.Ceiling(tempKelvinRet / 100) * 100;
            }
            return tempKelvinRet;
        }
        [DllImport("gdi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool DeleteDC([In] IntPtr hdc);
        [DllImport("gdi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr CreateDC(string lpszDriver, string lpszDeviceName, string lpszOutput, IntPtr devMode);

        /// <summary>
        /// GetDC with a zero handle returns a DC for the whole screen, which is handed back with
        /// ReleaseDC. DCs from CreateDC are freed with DeleteDC instead.
        /// </summary>
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Both ramp calls take a RAMP whose three arrays are already allocated with 256 entries. A
        /// zero or false result means failure.
        /// </summary>
        [DllImport("gdi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern int GetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);

        [DllImport("gdi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool SetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);

        /// <summary>
        /// Recovers the current multipliers of the first display, or of the screen DC when there is
        /// at most one display, by dividing a live ramp entry by _rampTemplateGet. When bUpdateTemp
        /// is set and the ramp's first nine entries are multiples of 256, that ramp divided by 256
        /// becomes the new template and is saved to the registry. The outputs are left as passed in
        /// if no usable entry is found.
        /// </summary>
        void GetGamma(ref ushort red, ref ushort green, ref ushort blue, bool bUpdateTemp = true)
        {
            int ret = 0;
            RAMP oldGamma = new RAMP();
            oldGamma.Red = new ushort[256];
            oldGamma.Green = new ushort[256];
            oldGamma.Blue = new ushort[256];
            DisplayDevices devices = new DisplayDevices();
            List<WinApi.DISPLAY_DEVICE> list = devices.GetDisplayDevices();

            MonitorInfo info = new MonitorInfo();

            try
            {
                if (list.Count <= 1)//only one monitor
                {
                    IntPtr hdc = GetDC(new IntPtr());
                    ret = GetDeviceGammaRamp(hdc, ref oldGamma);
                    ReleaseDC(new IntPtr(), hdc);
                }
                else
                {
                    info.DeviceDC = CreateDC(list[0].DeviceName, list[0].DeviceName, null, new IntPtr());
                    ret = GetDeviceGammaRamp(info.DeviceDC, ref oldGamma);
                    DeleteDC(info.DeviceDC);
                }

                // ret is zero when the ramp could not be read, so a failed read never replaces the
                // template.
                if (bUpdateTemp && ret != 0)
                {
                    //Check UVT 6500
                    bool bDef = true;
                    // Only entries 0 to 8 are tested; a ramp counts as unshifted when those are
                    // multiples of 256.
                    for (int i = 0; i < 9; i++)
                    {
                        if (!(((oldGamma.Red[i] % 256) == 0) && ((oldGamma.Green[i] % 256) == 0) && ((oldGamma.Blue[i] % 256) == 0)))
                        {
                            bDef = false;
                            break;
                        }
                    }
                    if (bDef)
                    {
                        // Each entry becomes 6 bytes (red, green, blue as UInt16), the layout the
                        // constructor parses.
                        List<byte> listbyte = new List<byte>();
                        for (int i = 0; i < 256; i++)
                        {
                            _rampTemplateGet.Red[i] = (ushort)(oldGamma.Red[i] / 256);
                            _rampTemplateGet.Green[i] = (ushort)(oldGamma.Green[i] / 256);
                            _rampTemplateGet.Blue[i] = (ushort)(oldGamma.Blue[i] / 256);
                            byte[] buffR = BitConverter.GetBytes(_rampTemplateGet.Red[i]);
                            listbyte.AddRange(buffR);
                            byte[] buffG = BitConverter.GetBytes(_rampTemplateGet.Green[i]);
                            listbyte.AddRange(buffG);
                            byte[] buffB = BitConverter.GetBytes(_rampTemplateGet.Blue[i]);
                            listbyte.AddRange(buffB);
                        }
                        byte[] buff = listbyte.ToArray();
                        using (RegistryKey software = Registry.CurrentUser.CreateSubKey(addinRegPath))
                        {
                            if (software != null)
                            {
                                software.SetValue("RampTemplate", buff);
                                software.Close();
                            }
                        }
                    }
                }

                // Entry 0 is skipped. The first entry with nonzero red and green is used, provided
                // blue is also nonzero or the whole blue channel ends at zero. Example: with a
                // template entry of 1 and ramp values 255, 180, 107 at index 1, the result is 255,
                // 180, 107, which Rgbtable maps to 3000.
                for (int i = 1; i < 256; i++)
                {
                    if ((oldGamma.Red[i] != 0) && (oldGamma.Green[i] != 0) && ((oldGamma.Blue[i] != 0) || (oldGamma.Blue[255] == 0)))
                    {
                        // A zero template entry divides by 1, so without a saved template the raw
                        // ramp value is returned.
                        red = (ushort)(oldGamma.Red[i] / ((_rampTemplateGet.Red[i] == 0) ? 1 : _rampTemplateGet.Red[i]));
                        green = (ushort)(oldGamma.Green[i] / ((_rampTemplateGet.Green[i] == 0) ? 1 : _rampTemplateGet.Green[i]));
                        blue = (ushort)(oldGamma.Blue[i] / ((_rampTemplateGet.Blue[i] == 0) ? 1 : _rampTemplateGet.Blue[i]));
                        Logger.Info(String.Format("Current RGB: {0},{1},{2}", red, green, blue));
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetGamma Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces _rampTemplate and _infos with fresh ones. It fills them from the screen DC
        /// ("All") when there is at most one display, and otherwise once per display name.
        /// currentCT is the temperature the ramps are expected to carry, and bSet decides whether
        /// the DCs stay open for SetGamma.
        /// </summary>
        void UpdateTemplate(int currentCT, bool bSet = true)
        {
            DisplayDevices devices = new DisplayDevices();
            List<WinApi.DISPLAY_DEVICE> list = devices.GetDisplayDevices();

            _rampTemplate = null;
            _infos = null;
            _rampTemplate = new Dictionary<string, RAMP>();
            _infos = new List<MonitorInfo>();

            if (list.Count <= 1)//only one monitor
            {
                UpdateEachMonitorGammaTemp("All", currentCT, bSet);
            }
            else
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    UpdateEachMonitorGammaTemp(list[i].DeviceName, currentCT, bSet);
                }
            }
            devices = null;
        }

        /// <summary>
        /// Reads one display's ramp and tries to find its base template. It first divides every
        /// entry by 256, which means 6500 K, and if that fails divides by nCT's Kelvintable
        /// multipliers. On success the divided ramp is stored under deviceName and OldCT becomes
        /// the temperature found. Otherwise OldCT stays 6500 and no template is stored.
        /// </summary>
        void UpdateEachMonitorGammaTemp(string deviceName, int nCT, bool bSet)
        {
            int ret = 0;
            RAMP oldGamma = new RAMP();
            oldGamma.Red = new ushort[256];
            oldGamma.Green = new ushort[256];
            oldGamma.Blue = new ushort[256];
            MonitorInfo info = new MonitorInfo();
            info.OldCT = 6500;

            try
            {
                info.DeviceName = deviceName;
                if (deviceName == "All")
                {
                    info.DeviceDC = GetDC(new IntPtr());
                    ret = GetDeviceGammaRamp(info.DeviceDC, ref oldGamma);
                    // When bSet is true the DC stays open in info.DeviceDC, and SetGamma releases
                    // it.
                    if (!bSet)
                    {
                        ReleaseDC(new IntPtr(), info.DeviceDC);
                    }
                }
                else
                {
                    info.DeviceDC = CreateDC(deviceName, deviceName, null, new IntPtr());
                    ret = GetDeviceGammaRamp(info.DeviceDC, ref oldGamma);
                    if (!bSet)
                    {
                        DeleteDC(info.DeviceDC);
                    }
                }

                bool bAdd = false;
                // Only entry 9 is checked to detect an all-zero ramp; no template is kept in that
                // case.
                if (oldGamma.Red[9] == 0 && oldGamma.Green[9] == 0 && oldGamma.Blue[9] == 0)
                {
                    Logger.Info("CC ramp matrix is all zero");
                }
                else
                {
                    bool bDefault = true;
                    for (int i = 0; i < 256; i++)
                    {
                        if (((oldGamma.Red[i] % 256) == 0) && ((oldGamma.Green[i] % 256) == 0) && ((oldGamma.Blue[i] % 256) == 0))
                        {
                            // The division is done in place, so the quotient becomes the stored
                            // base entry.
                            oldGamma.Red[i] = (ushort)(oldGamma.Red[i] / 256);
                            oldGamma.Green[i] = (ushort)(oldGamma.Green[i] / 256);
                            oldGamma.Blue[i] = (ushort)(oldGamma.Blue[i] / 256);
                        }
                        else
                        {
                            Logger.Info("CC ramp matrix cannot be divided by 256");
                            bDefault = false;
                            break;
                        }
                    }
                    if (bDefault)
                    {
                        info.OldCT = 6500;
                        bAdd = true;
                    }
                    else
                    {
                        // A one-element zero array stands for no match. Because uvt[0] is zero,
                        // the check below stops before reading uvt[1].
                        ushort[] uvt = new ushort[1];
                        if (nCT != 0)
                        {
                            if (Kelvintable.ContainsKey(nCT))
                            {
                                uvt = Kelvintable[nCT];
                            }
                        }
                        // Example: nCT 3000 gives 255, 180, 107. A ramp written from template
                        // entry 4 holds 1020, 720, 428, which divide back to 4 in every channel.
                        if (uvt[0] != 0 && uvt[1] != 0 && uvt[2] != 0)
                        {
                            bool bDivided = true;
                            for (int i = 0; i < 256; i++)
                            {
                                if (((oldGamma.Red[i] % uvt[0]) == 0) && ((oldGamma.Green[i] % uvt[1]) == 0) && ((oldGamma.Blue[i] % uvt[2]) == 0))
                                {
                                    oldGamma.Red[i] = (ushort)(oldGamma.Red[i] / uvt[0]);
                                    oldGamma.Green[i] = (ushort)(oldGamma.Green[i] / uvt[1]);
                                    oldGamma.Blue[i] = (ushort)(oldGamma.Blue[i] / uvt[2]);
                                }
                                else
                                {
                                    Logger.Info("CC ramp matrix cannot be divided by current CT");
                                    bDivided = false;
                                    break;
                                }
                            }
                            if (bDivided)
                            {
                                info.OldCT = nCT;
                                bAdd = true;
                            }
                        }
                        else
                        {
                            Logger.Info("CCCan't find mapping RGB");
                        }
                    }
                }
                if (bAdd)
                {
                    _rampTemplate.Add(deviceName, oldGamma);
                }
            }
            catch (Exception e)
            {
                Logger.Error("UpdateEachMonitorGammaTemp Exception: " + e.Message);
            }
            // This is added outside the try, so every display gets an entry and SetGamma still
            // runs for it after a failure.
            _infos.Add(info);
        }

        /// <summary>
        /// Writes one ramp per 100 K step from info.OldCT to newCT, ending on newCT, then frees the
        /// DC that UpdateEachMonitorGammaTemp opened. Each ramp entry is the display's base
        /// template times the step's multipliers, or the entry index times them when no template
        /// was found.
        /// </summary>
        void SetGamma(MonitorInfo info, int newCT, int delay)
        {
            ushort red = 0;
            ushort green = 0;
            ushort blue = 0;
            RAMP oldGamma = new RAMP();
            oldGamma.Red = new ushort[256];
            oldGamma.Green = new ushort[256];
            oldGamma.Blue = new ushort[256];
            int diff = 0;

            // Example: OldCT 6500 and newCT 5000 give diff -15. The loop then runs i from 15 down
            // to 0 at 5000 + i * 100, from 6500 to 5000, which is 16 writes. With diff 0 a single
            // ramp for newCT is written.
            diff = (newCT - info.OldCT) / 100;

            try
            {
                bool isContains = _rampTemplate.ContainsKey(info.DeviceName);
                for (int i = Math.Abs(diff); i >= 0; i--)
                {
                    if (diff > 0)
                    {
                        TemperatureColorToRGB(newCT - (i * 100), ref red, ref green, ref blue);
                    }
                    else
                    {
                        TemperatureColorToRGB(newCT + (i * 100), ref red, ref green, ref blue);
                    }
                    if (isContains)
                    {
                        for (ushort j = 0; j < 256; j++)
                        {
                            oldGamma.Red[j] = (ushort)(_rampTemplate[info.DeviceName].Red[j] * red);
                            oldGamma.Green[j] = (ushort)(_rampTemplate[info.DeviceName].Green[j] * green);
                            oldGamma.Blue[j] = (ushort)(_rampTemplate[info.DeviceName].Blue[j] * blue);
                        }
                    }
                    else
                    {
                        for (ushort j = 0; j < 256; j++)
                        {
                            // Without a template the index itself is the base, so the 6500
                            // multiplier of 256 gives j * 256, from 0 to 65280.
                            oldGamma.Red[j] = (ushort)(j * red);
                            oldGamma.Green[j] = (ushort)(j * green);
                            oldGamma.Blue[j] = (ushort)(j * blue);
                        }
                    }
                    bool bRet = SetDeviceGammaRamp(info.DeviceDC, ref oldGamma);
                    // Any other delay value writes all steps back to back.
                    if (delay == 1)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("SetGamma Exception: " + e.Message);
            }

            try
            {
                // A screen DC from GetDC goes back through ReleaseDC, while a CreateDC handle is
                // deleted.
                if (info.DeviceName == "All")
                {
                    ReleaseDC(new IntPtr(), info.DeviceDC);
                }
                else
                {
                    DeleteDC(info.DeviceDC);
                }
            }
            catch (Exception e)
            {
                Logger.Error("SetGamma Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the multipliers for an exact Kelvintable key. Any other value gives 256 in each
        /// channel, the same as 6500.
        /// </summary>
        void TemperatureColorToRGB(int tmpKelvin, ref ushort red, ref ushort green, ref ushort blue)
        {
            if (Kelvintable.ContainsKey(tmpKelvin))
            {
                ushort[] uvt = Kelvintable[tmpKelvin];
                red = uvt[0];
                green = uvt[1];
                blue = uvt[2];
            }
            else
            {
                red = 256;
                green = 256;
                blue = 256;
            }
        }

        /// <summary>
        /// Packs the multipliers into one key as in Rgbtable and returns its temperature, or 6500
        /// when the key is absent. Example: 255, 196, 137 pack to 255 + 50176 + 8978432 = 9028863,
        /// which maps to 3500.
        /// </summary>
        double RGBToTemperatureColor(ushort r, ushort g, ushort b)
        {
            double nKelvin = 6500;
            try
            {
                uint sum = ((uint)r) | ((uint)g << 8) | ((uint)b << 16);
                if (Rgbtable.ContainsKey(sum))
                {
                    nKelvin = Rgbtable[sum];
                }
                else
                {
                    Logger.Info("CC no value found in table (RGB to kelvin)");
                }
            }
            catch (Exception e)
            {
                Logger.Error("RGBToTemperatureColor Exception: " + e.Message);
            }
            return nKelvin;
        }

        /// <summary>
        /// Being a struct, it is copied into _infos and into each SetGamma call. OldCT is the
        /// temperature detected in the display's ramp, or 6500 when none matched.
        /// </summary>
        [ExcludeFromCodeCoverage]
        struct MonitorInfo
        {
            public string DeviceName;
            public IntPtr DeviceDC;
            public int OldCT;
        }
        /// <summary>
        /// Layout passed to the gamma ramp calls: 256 red, 256 green and 256 blue 16-bit entries
        /// marshaled inline. Each array must be allocated with 256 entries before a call.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public struct RAMP
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Red;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Green;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Blue;
        }
        [ExcludeFromCodeCoverage]
        struct XYZ
        {
            public double X;
            public double Y;
            public double Z;
        }
        [ExcludeFromCodeCoverage]
        struct UVT
        {
            public double u;
            public double v;
            public double t;
        }
    }
}
