namespace Telrevex.Mapping
{
	/// <summary>
	/// The codes of one user language (by its Windows sLanguage code): for the catalog server (Quest)
	/// and for the packages and strings (LPS).
	/// </summary>
	public class Language
	{
		public string Quest { get; set; }

		public string LPS { get; set; }
	}
}
