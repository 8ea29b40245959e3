using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the CPU address width is one of these.
	/// </summary>
	[Serializable()]
	public class _CPUElement : IRule, IElement
	{
		public string[] CPUTypes { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_CPUElement o = obj as _CPUElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(CPUTypes, o.CPUTypes, false);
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
			get { return "_CPUAddressWidth"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
