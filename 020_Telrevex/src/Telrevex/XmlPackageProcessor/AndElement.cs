using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// All enclosed rules must hold.
	/// </summary>
	[Serializable()]
	public class AndElement : LogicalElement
	{
		public override string ElementName
		{
			get { return "And"; }
		}
	}
}
