using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary text of the package in several languages.
	/// </summary>
	[Serializable()]
	public class SummaryElement : IElement
	{
		public Language Default { get; set; }
		public TextElement[] Descs { get; set; }

		public override bool Equals(object obj)
		{
			SummaryElement o = obj as SummaryElement;

			if (o == null)
				return false;

			return object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(Descs, o.Descs, false);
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
			get { return "Summary"; }
		}

		#endregion
	}
}
