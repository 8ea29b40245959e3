using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Machine types, systems and languages the package is published for.
	/// </summary>
	[Serializable()]
	public class PublishingInfoElement : IElement
	{
		public string[] MTMs { get; set; }
		public string[] OSs { get; set; }
		public Language[] OSLangs { get; set; }

		public override bool Equals(object obj)
		{
			PublishingInfoElement o = obj as PublishingInfoElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(MTMs, o.MTMs, false) &&
				Util.Misc.CompareArrays(OSs, o.OSs, false) &&
				Util.Misc.CompareArrays(OSLangs, o.OSLangs, false);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public string ElementName
		{
			get { return "PublishingInfo"; }
		}

		#endregion
	}
}
