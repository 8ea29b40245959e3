using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// At least one enclosed rule must hold.
	/// </summary>
	[Serializable()]
	public class OrElement : LogicalElement
	{
		public override string ElementName
		{
			get { return "Or"; }
		}
	}
}
