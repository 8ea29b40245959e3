namespace SecurityCenterContract.DataTypes
{
    /// <summary>
    /// Types of AntiVirus
    /// </summary>
    public enum AntiVirusType
    {
        /// <summary>
        /// Windows Defender
        /// </summary>
        WindowsDefender = 0,

        /// <summary>
        /// Other AntiVirus
        /// </summary>
        Other = 1
    }
}
