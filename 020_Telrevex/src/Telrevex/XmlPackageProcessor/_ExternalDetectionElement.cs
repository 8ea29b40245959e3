using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the external command returns one of the codes.
	/// </summary>
	[Serializable()]
	public class _ExternalDetectionElement : IRule, IElement
	{
		public string RC { get; set; }
		public string Value { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_ExternalDetectionElement o = obj as _ExternalDetectionElement;

			if (o == null)
				return false;

			return object.Equals(RC, o.RC) &&
				object.Equals(Value, o.Value);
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
			get { return "_ExternalDetection"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
