using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Provides methods to query system firmware tables and retrieve SMBIOS (System Management BIOS) information.
    /// </summary>
    /// <remarks>This utility uses platform-specific APIs and is currently supported only on Windows systems.
    /// Use this class to obtain details such as BIOS version, manufacturer, model, serial number, UUID, and enclosure
    /// type. This class is intended for scenarios that require hardware or firmware inventory, asset management, or
    /// diagnostics. All methods and properties are static and thread-safe.</remarks>
    public class SmbiosUtility
    {
        /// <summary>
        /// Retrieves retrieves a specified system firmware table.
        /// </summary>
        /// <param name="firmwareTableProviderSignature"></param>
        /// <param name="firmwareTableID"></param>
        /// <param name="firmwareTableBuffer"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getsystemfirmwaretable">
        /// GetSystemFirmwareTable Function (winbase.h)
        ///</see>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern uint
        GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableID, nint firmwareTableBuffer, uint bufferSize);
        
        /// <summary>
        /// Retrieves SMBIOS structure types 0 (Bios), 1 (System), 2 (Baseboard), 3 (Enclosure).
        /// </summary>
        /// <remarks>The SmbiosInfo object is populated with manufacturer, model, serial numbers, UUIDs, enclosure type, bios version and releasedate.</remarks>
        /// <returns></returns>
        /// <exception cref="Exception">Failed to retrieve table size or table data.</exception>
        public static SmbiosInfo GetSystemInformation()
        {
            // The four ASCII codes are packed with 'R' in the high byte, so the signature reads
            // "RSMB" most-significant first, which is the order the provider argument expects.
            var providerSignature = (uint)('R' << 24 | 'S' << 16 | 'M' << 8 | 'B');

            // A null buffer with size zero only asks for the required size; zero back means the
            // call failed, so no buffer is allocated.
            uint size = GetSystemFirmwareTable(providerSignature, 0, IntPtr.Zero, 0);
            if (size == 0)
                throw new Exception("Failed to retrieve table size.");

            // Unmanaged memory is used because the native call writes into a raw pointer; the
            // finally block always frees it, even when parsing throws.
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                // The second call fills the buffer; a result of zero is a failure even though the
                // size was known a moment earlier.
                uint result = GetSystemFirmwareTable(providerSignature, 0, buffer, size);
                if (result == 0)
                    throw new Exception("Failed to retrieve table data.");

                // The data is copied into a managed array so parsing never touches the unmanaged
                // buffer after it is freed.
                byte[] data = new byte[size];
                Marshal.Copy(buffer, data, 0, (int)size);

                // The whole returned block is parsed; the parser skips its RawSMBIOSData header.
                return ParseRsmbFirmwareTable(data);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Parses SMBIOS firmware table
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SmbiosInfo ParseRsmbFirmwareTable(byte[] data)
        {
            var info = new SmbiosInfo();

            // Each structure is a formatted area whose length is its second byte, followed by a
            // string set that ends in two zero bytes.
            // The structures start after the 8-byte RawSMBIOSData header (calling method, major,
            // minor, DMI revision, 4-byte table length).
            int offset = 8;
            while (offset < data.Length)
            {
                byte type = data[offset];
                byte length = data[offset + 1];

                // A zero length would keep the offset fixed and loop forever, so the walk stops
                // there.
                if (length == 0)
                    break;

                if (type == 0)
                {
                    // String fields hold 1-based indexes into the string set after the formatted
                    // area, not text; zero means no string.
                    var vendorIndex = data[offset + 4];
                    var biosVersionIndex = data[offset + 5];
                    var releaseDateIndex = data[offset + 8];

                    info.Type0Vendor = GetString(data, offset, length, vendorIndex);
                    info.Type0BiosVersion = GetString(data, offset, length, biosVersionIndex);
                    info.Type0BiosReleaseDate = GetString(data, offset, length, releaseDateIndex);
                }
                else if (type == 1)
                {
                    var manufacturerIndex = data[offset + 4];
                    var productNameIndex = data[offset + 5];
                    var serialNumberIndex = data[offset + 7];
                    // SKU and family sit at 0x19 and 0x1A, so these reads assume a formatted area
                    // longer than 0x1A bytes.
                    var skuNumberIndex = data[offset + 0x19];
                    var familyIndex = data[offset + 0x1A];

                    info.Type1Manufacturer = GetString(data, offset, length, manufacturerIndex);
                    info.Type1Model = GetString(data, offset, length, productNameIndex);
                    info.Type1SerialNumber = GetString(data, offset, length, serialNumberIndex);
                    info.Type1Sku = GetString(data, offset, length, skuNumberIndex);
                    info.Type1Family = GetString(data, offset, length, familyIndex);

                    try
                    {
                        // The UUID spans bytes 0x08 to 0x17, so a length above 0x18 means all 16
                        // bytes lie inside the formatted area.
                        if (length > 0x18) // UUID at 0x8, 16 bytes = 24 bytes
                        {
                            var uuidBytes = new byte[16];
                            Array.Copy(data, offset + 0x8, uuidBytes, 0, 16);
                            // The Guid constructor reads the first three fields little-endian, so
                            // the text comes out in that byte order.
                            info.Type1Uuid = new Guid(uuidBytes).ToString();
                        }
                        
                    }
                    catch (Exception)
                    {
                        // go with it 
                    }
                }
                else if (type == 2) // Type2 - Base board info
                {
                    var serialNumberIndex = data[offset + 7];
                    var familyIndex = data[offset + 5];
                    info.Type2SerialNumber = GetString(data, offset, length, serialNumberIndex);
                    info.Type2Family = GetString(data, offset, length, familyIndex);
                }
                else if (type == 3)
                {
                    // Bit 7 only flags a chassis lock; the type is in the low seven bits.
                    var enclosureType = (byte)(data[offset + 5] & 0x7F);
                    info.Type3EnclosureType = GetEnclosureTypeName(enclosureType);
                }

                // After the formatted area the offset lands on the string set, which is skipped
                // next to reach the following structure.
                offset += length;

                // Skip string section (ends with double null)
                while (offset + 1 < data.Length && !(data[offset] == 0 && data[offset + 1] == 0))
                    offset++;

                // Skip the double null terminator
                offset += 2;
            }

            return info;
        }

        /// <summary>
        /// Gets the name representation for the provided enclosure type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private static string GetEnclosureTypeName(byte type)
        {
            // Unlisted codes fall to "Unknown", the same text as code 0x02, so the two cannot be
            // told apart.
            switch (type)
            {
                case 0x01: return "Other";
                case 0x02: return "Unknown";
                case 0x03: return "Desktop";
                case 0x04: return "Low Profile Desktop";
                case 0x05: return "Pizza Box";
                case 0x06: return "Mini Tower";
                case 0x07: return "Tower";
                case 0x08: return "Portable";
                case 0x09: return "Laptop";
                case 0x0A: return "Notebook";
                case 0x0B: return "Handheld";
                case 0x0C: return "Docking Station";
                case 0x0D: return "All-in-One";
                case 0x0E: return "Sub-Notebook";
                case 0x0F: return "Space-Saving";
                case 0x10: return "Lunch Box";
                case 0x11: return "Main Server Chassis";
                case 0x12: return "Expansion Chassis";
                case 0x13: return "Sub-Chassis";
                case 0x14: return "Bus Expansion Chassis";
                case 0x15: return "Peripheral Chassis";
                case 0x16: return "RAID Chassis";
                case 0x17: return "Rack-Mount Chassis";
                case 0x18: return "Sealed-Case PC";
                case 0x19: return "Multi-System Chassis";
                case 0x1A: return "Compact PCI";
                case 0x1B: return "Advanced TCA";
                case 0x1C: return "Blade";
                case 0x1D: return "Blade Enclosure";
                case 0x1E: return "Tablet";
                case 0x1F: return "Convertible";
                case 0x20: return "Detachable";
                case 0x21: return "IoT Gateway";
                case 0x22: return "Embedded PC";
                case 0x23: return "Mini PC";
                case 0x24: return "Stick PC";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// The index counts strings from 1 after the formatted area; any index past the end of the
        /// data gives an empty string.
        /// </summary>
        private static string GetString(byte[] data, int structureStart, int structureLength, int stringIndex)
        {
            if (stringIndex == 0)
                return string.Empty;

            int offset = structureStart + structureLength; // Begin of string table

            if (offset >= data.Length)
                return string.Empty;

            // Skip to requested string index
            int currentIndex = 1;
            // Example: index 3 skips two zero-terminated strings and returns the third.
            while (currentIndex < stringIndex)
            {
                // Move to the next null-terminated string
                while (offset < data.Length && data[offset] != 0)
                    offset++;

                offset++; // Skip the null terminator

                if (offset >= data.Length)
                    return string.Empty;

                currentIndex++;
            }

            // Extract the string from the current offset
            int endOffset = offset;
            while (endOffset < data.Length && data[endOffset] != 0)
                endOffset++;

            // The text is decoded as ASCII, so bytes above 0x7F do not come through as themselves.
            return Encoding.ASCII.GetString(data, offset, endOffset - offset);
        }

        /// <summary>
        /// Represents structured information collected from SMBIOS tables.
        /// </summary>
        /// <remarks><code>SMBIOS</code> (System Management BIOS) is a standardized structure that stores BIOS and
        /// hardware details. This class holds parsed values from different SMBIOS table types.</remarks>
        public class SmbiosInfo
        {
            /// <summary>
            /// BIOS vendor name (SMBIOS Type 0)
            /// </summary>
            public string Type0Vendor { get; set; }

            /// <summary>
            /// BIOS version (SMBIOS Type 0)
            /// </summary>
            public string Type0BiosVersion { get; set; }

            /// <summary>
            /// BIOS release date (SMBIOS Type 0)
            /// </summary>
            public string Type0BiosReleaseDate { get; set; }

            /// <summary>
            /// The name of the system manufacturer
            /// </summary>
            public string Type1Manufacturer { get; set; }

            /// <summary>
            /// The product or model name
            /// </summary>
            public string Type1Model { get; set; }

            /// <summary>
            /// The system's serial number (SMBIOS Type 1)
            /// </summary>
            public string Type1SerialNumber { get; set; }

            /// <summary>
            /// The system's Stock Keeping Unit identifier
            /// </summary>
            public string Type1Sku { get; set; }

            /// <summary>
            /// The system's Universally Unique Identifier (UUID)
            /// </summary>
            public string Type1Uuid { get; set; }

            /// <summary>
            /// The product family name
            /// </summary>
            public string Type1Family { get; set; }

            /// <summary>
            /// The serial number of the motherboard/baseboard. (SMBIOS Type 2)
            /// </summary>
            public string Type2SerialNumber { get; set; }

            /// <summary>
            /// The motherboard/baseboard family
            /// </summary>
            public string Type2Family { get; set; }

            /// <summary>
            /// The type of physical enclosure (e.g., Desktop, Tower, Laptop) SMBIOS Type 3
            /// </summary>
            public string Type3EnclosureType { get; set; }
        }
    }
}
