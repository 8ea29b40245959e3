using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the operating system is one of these.
	/// </summary>
	[Serializable()]
	public class _OSElement : IRule, IElement
	{
		public string[] OsNames { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_OSElement o = obj as _OSElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(OsNames, o.OsNames, false);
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
			get { return "_OS"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
