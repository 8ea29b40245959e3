using System;
using System.Collections.Generic;
using System.Xml;

namespace Telrevex.Mapping
{
	/// <summary>
	/// Reads the mapping file of languages and operating systems:
	/// &lt;Mapping&gt;&lt;Languages&gt;&lt;Language Code="ENU" Quest="EN" LPS="en"/&gt;...&lt;/Languages&gt;
	/// &lt;OSs&gt;&lt;OS Tvtia="..." Quest="..." PCDPackSpec="..."/&gt;...&lt;/OSs&gt;&lt;/Mapping&gt;.
	/// A lookup of a code that the file lacks throws KeyNotFoundException.
	/// </summary>
	public class MappingParser
	{
		public Dictionary<string, Language> Languages { get; } = new Dictionary<string, Language>(StringComparer.OrdinalIgnoreCase);

		public Dictionary<OSeGatherer, OSMapping> OSs { get; } = new Dictionary<OSeGatherer, OSMapping>();

		public MappingParser(string path)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			foreach (XmlElement e in document.SelectNodes("//Languages/Language"))
			{
				this.Languages[e.GetAttribute("Code")] = new Language { Quest = e.GetAttribute("Quest"), LPS = e.GetAttribute("LPS") };
			}
			foreach (XmlElement e in document.SelectNodes("//OSs/OS"))
			{
				this.OSs[new OSeGatherer { OSTvtia = e.GetAttribute("Tvtia") }] = new OSMapping { OSQuest = e.GetAttribute("Quest"), OSPCDPackSpec = e.GetAttribute("PCDPackSpec") };
			}
		}
	}
}
