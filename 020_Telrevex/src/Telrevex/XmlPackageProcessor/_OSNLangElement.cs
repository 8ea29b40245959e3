using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the OS culture is one of these.
	/// </summary>
	[Serializable()]
	public class _OSNLangElement : IRule, IElement
	{
		public string[] Langs { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_OSNLangElement o = obj as _OSNLangElement;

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
			get { return "_OSNLang"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
