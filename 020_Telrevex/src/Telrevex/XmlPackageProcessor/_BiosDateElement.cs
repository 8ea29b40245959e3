using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the BIOS date matches.
	/// </summary>
	[Serializable()]
	public class _BiosDateElement : IRule, IElement
	{
		public DateTime[] Date { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_BiosDateElement o = obj as _BiosDateElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Date, o.Date, false);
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
			get { return "_BiosDate"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
