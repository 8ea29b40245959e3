// Stand-in: the machine facts that Windows always provides and that Linux keeps elsewhere. Windows
// copies the SMBIOS values into HKLM\HARDWARE\DESCRIPTION\System\BIOS and sets %PROGRAMDATA%; here the
// host fills them, before any add-in runs, from /sys/class/dmi/id and the common application data
// folder. A value this machine doesn't have is written empty, as a machine whose firmware leaves it blank.
using System;
using System.IO;
using Microsoft.Win32;

namespace AddinHost
{
    public static class MachineFacts
    {
        private static readonly string[,] BiosValues =
        {
            { "SystemManufacturer", "sys_vendor" },
            { "SystemProductName", "product_name" },
            { "SystemFamily", "product_family" },
            { "SystemVersion", "product_version" },
            { "SystemSKU", "product_sku" },
            { "SystemSerialNumber", "product_serial" },
            { "BIOSVendor", "bios_vendor" },
            { "BIOSVersion", "bios_version" },
            { "BIOSReleaseDate", "bios_date" },
            { "BaseBoardManufacturer", "board_vendor" },
            { "BaseBoardProduct", "board_name" },
        };

        public static void Fill()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }
            if (Environment.GetEnvironmentVariable("PROGRAMDATA") == null)
            {
                Environment.SetEnvironmentVariable("PROGRAMDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
            try
            {
                using (RegistryKey bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    for (int i = 0; i < BiosValues.GetLength(0); i++)
                    {
                        if (bios.GetValue(BiosValues[i, 0]) == null)
                        {
                            bios.SetValue(BiosValues[i, 0], Read(Path.Combine("/sys/class/dmi/id", BiosValues[i, 1])));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"machine facts not written: {ex.Message}");
            }
        }

        private static string Read(string file)
        {
            try
            {
                return File.ReadAllText(file).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
