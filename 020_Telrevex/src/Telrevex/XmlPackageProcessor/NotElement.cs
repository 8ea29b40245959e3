using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The enclosed rule must not hold.
	/// </summary>
	[Serializable()]
	public class NotElement : LogicalElement
	{
		public override string ElementName
		{
			get { return "Not"; }
		}
	}
}
