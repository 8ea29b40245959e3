using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the OS language is one of these.
	/// </summary>
	[Serializable()]
	public class _OSLangElement : IRule, IElement
	{
		public Language[] Langs { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_OSLangElement o = obj as _OSLangElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Langs, o.Langs, false);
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
			get { return "_OSLang"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
