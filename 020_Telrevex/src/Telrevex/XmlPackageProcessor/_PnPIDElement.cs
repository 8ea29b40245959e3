using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when a device with the PnP id is present.
	/// </summary>
	[Serializable()]
	public class _PnPIDElement : IRule, IElement
	{
		public string PnPId { get; set; }
		public string[] OrComment { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_PnPIDElement o = obj as _PnPIDElement;

			if (o == null)
				return false;

			return object.Equals(PnPId, o.PnPId);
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
			get { return "_PnPID"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
