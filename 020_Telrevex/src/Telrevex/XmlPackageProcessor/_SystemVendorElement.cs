using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the system vendor is one of these.
	/// </summary>
	[Serializable()]
	public class _SystemVendorElement : IRule, IElement
	{
		public string[] Name { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_SystemVendorElement o = obj as _SystemVendorElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Name, o.Name, false);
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
			get { return "_SystemVendor"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
