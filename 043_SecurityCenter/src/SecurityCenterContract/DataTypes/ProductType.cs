namespace SecurityCenterContract.DataTypes
{
    /// <summary>
    /// Enum for security product type
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// Antivirus
        /// </summary>
        AntiVirus = 0,

        /// <summary>
        /// Antispam
        /// </summary>
        AntiSpam = 1,

        /// <summary>
        /// Firewall
        /// </summary>
        Firewall = 2
    }
}
