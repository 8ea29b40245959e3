using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Severity that applies instead of Severity when its rule holds.
	/// </summary>
	[Serializable()]
	public class SeverityOverrideElement : IElement
	{
		public SeverityType Type { get; set; }
		public LogicalElement Rule { get; set; }

		public override bool Equals(object obj)
		{
			SeverityOverrideElement o = obj as SeverityOverrideElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type) &&
				object.Equals(Rule, o.Rule);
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
			get { return "SeverityOverride"; }
		}

		#endregion
	}
}
