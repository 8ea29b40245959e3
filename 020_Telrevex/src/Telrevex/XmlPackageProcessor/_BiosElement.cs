using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the BIOS level matches.
	/// </summary>
	[Serializable()]
	public class _BiosElement : IRule, IElement
	{
		public string[] Level { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_BiosElement o = obj as _BiosElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Level, o.Level, false);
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
			get { return "_Bios"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
