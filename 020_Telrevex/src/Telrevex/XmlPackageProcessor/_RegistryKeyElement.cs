using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the registry key exists.
	/// </summary>
	[Serializable()]
	public class _RegistryKeyElement : IRule, IElement
	{
		public string[] Key { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_RegistryKeyElement o = obj as _RegistryKeyElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Key, o.Key, false);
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
			get { return "_RegistryKey"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
