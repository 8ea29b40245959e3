using System;

namespace Telrevex.DataTypes
{
    /// <summary>
    /// An installed app package: its full name, family name and version.
    /// </summary>
    public class PackageInformation
    {
        public string FullName { get; set; }
        public string FamilyName { get; set; }
        public Version AppVersion { get; set; }
    }
}
