using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    /// <summary>
    /// The SMBIOS values that Windows copies into HKLM\HARDWARE\DESCRIPTION\System\BIOS; a value
    /// that is not there reads as null.
    /// </summary>
    public class SmbInfo : ISmbInfo
    {
        private const string BiosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";

        private readonly IRegistryQuery _registry;

        public SmbInfo(IRegistryQuery registry)
        {
            _registry = registry;
        }

        public string Mtm => _registry.QueryValue(BiosKey, "SystemProductName");

        public string Family => _registry.QueryValue(BiosKey, "SystemFamily");

        public string SubBrand => _registry.QueryValue(BiosKey, "SystemVersion");

        public string EvritraSerialNumber => _registry.QueryValue(BiosKey, "SystemSerialNumber");

        public string BiosVersion => _registry.QueryValue(BiosKey, "BIOSVersion");

        /// <summary>
        /// The machine type: the first four characters of the MTM.
        /// </summary>
        public string Mt => Mtm == null || Mtm.Length < 4 ? Mtm : Mtm.Substring(0, 4);

        public string BiosDate => _registry.QueryValue(BiosKey, "BIOSReleaseDate");

        /// <summary>
        /// The embedded controller's firmware version, major.minor.
        /// </summary>
        public string EcVersion
        {
            get
            {
                string major = _registry.QueryValue(BiosKey, "ECFirmwareMajorRelease");
                string minor = _registry.QueryValue(BiosKey, "ECFirmwareMinorRelease");
                return major == null ? null : $"{major}.{minor}";
            }
        }

        public string Sku => _registry.QueryValue(BiosKey, "SystemSKU");

        public string Manufacturer => _registry.QueryValue(BiosKey, "SystemManufacturer");

        /// <summary>
        /// From the first SMBIOS chassis type that WMI reports: 8-10 and 14 are portable cases,
        /// 30-32 tablets and detachables, 3-7 and 13-16 desktop cases; Unknown where WMI can't tell.
        /// </summary>
        public EnclosureType EvritraEnclosureType
        {
            get
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                    {
                        foreach (ManagementObject enclosure in searcher.Get())
                        {
                            foreach (ushort type in (ushort[])enclosure["ChassisTypes"] ?? new ushort[0])
                            {
                                if (type >= 8 && type <= 10 || type == 14) return EnclosureType.Laptop;
                                if (type >= 30 && type <= 32) return EnclosureType.Tablet;
                                if (type >= 3 && type <= 7 || type >= 13 && type <= 16) return EnclosureType.Desktop;
                            }
                        }
                    }
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    LogUtil.Logger.Warn("chassis type not available: " + ex.Message);
                }
                return EnclosureType.Unknown;
            }
        }

        /// <summary>
        /// Think and Idea machines name their brand at the start of the family; other machines of
        /// the maker carry its name; anything else has none.
        /// </summary>
        public BrandType Brand
        {
            get
            {
                string family = Family ?? string.Empty;
                if (family.StartsWith("Think", StringComparison.OrdinalIgnoreCase)) return BrandType.Think;
                if (family.StartsWith("Idea", StringComparison.OrdinalIgnoreCase)) return BrandType.Idea;
                string maker = Manufacturer ?? string.Empty;
                return maker.IndexOf("Evritra", StringComparison.OrdinalIgnoreCase) >= 0 ? BrandType.Evritra : BrandType.None;
            }
        }

        /// <summary>
        /// A stable id of the machine that does not show its serial number: a SHA-256 of it.
        /// </summary>
        public string EvritraDeviceId
        {
            get
            {
                string serial = EvritraSerialNumber;
                if (string.IsNullOrEmpty(serial)) return null;
                using (var sha = SHA256.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(serial))).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }
    }
}
