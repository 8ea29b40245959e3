using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the machine is one of these systems.
	/// </summary>
	[Serializable()]
	public class _SupportedSystemsElement : IRule, IElement
	{
		public string[] System { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_SupportedSystemsElement o = obj as _SupportedSystemsElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(System, o.System, false);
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
			get { return "_SupportedSystems"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
