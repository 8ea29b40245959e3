using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Severity of the package (type attribute holds the number of the SeverityType).
	/// </summary>
	[Serializable()]
	public class SeverityElement : IElement
	{
		public SeverityType Type { get; set; }
		public string[] SeverityOverridecomment { get; set; }

		public override bool Equals(object obj)
		{
			SeverityElement o = obj as SeverityElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type);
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
			get { return "Severity"; }
		}

		#endregion
	}
}
