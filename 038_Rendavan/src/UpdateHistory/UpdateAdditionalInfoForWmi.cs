namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// Holds the error codes written with an update's history entry so a client reading them can
    /// match on the exact text.
    /// </summary>
    public class UpdateAdditionalInfoForWmi
	{
		// Please keep the strings below for the UI client to check for the error result. Don't alter them.
		public const string InstallerFileNotExist = "InstallerFileNotExist";
		public const string InsatllerCrcNotMatch = "InsatllerFileCrcNotMatch";
		/// <summary>
		/// Each value is recorded as the error code in update history. InsatllerCrcNotMatch keeps
		/// its misspelt name, and its value differs from the name.
		/// </summary>
		public const string ExternalFileNotExist = "ExternalFileNotExist";
		public const string ExternalFileCrcNotMatch = "ExternalFileCrcNotMatch";
		public const string PackageCrcIsSHA1 = "Cannot process package because the file CRC checksum is not SHA-256";
	}
}
