namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// One package line of an update catalog: where its descriptor XML is and what it says about it.
	/// </summary>
	public class Descriptor
	{
		public string FileDescription { get; set; }
		public string Version { get; set; }
		public string ReleaseDate { get; set; }
		public int Size { get; set; }
		public string ServerUrl { get; set; }
		public string Url { get; set; }
		public string Mode { get; set; }
		public string FileName { get; set; }
		public string DisplayLicense { get; set; }
		public string Category { get; set; }
		public string SHA256 { get; set; }
		public string Source { get; set; }
	}
}
