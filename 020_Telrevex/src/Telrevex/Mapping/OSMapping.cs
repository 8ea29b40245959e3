namespace Telrevex.Mapping
{
	/// <summary>
	/// The codes of one operating system: for the catalog server (Quest) and for the package specs.
	/// </summary>
	public class OSMapping
	{
		public string OSQuest { get; set; }

		public string OSPCDPackSpec { get; set; }
	}
}
