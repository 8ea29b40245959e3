using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the firmware of the hardware ids is at the version.
	/// </summary>
	[Serializable()]
	public class _FirmwareElement : IRule, IElement
	{
		public string[] HardwareIDs { get; set; }
		public string Version { get; set; }
		public bool HexToDecimal { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_FirmwareElement o = obj as _FirmwareElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(HardwareIDs, o.HardwareIDs, false) &&
				object.Equals(Version, o.Version) &&
				object.Equals(HexToDecimal, o.HexToDecimal);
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
			get { return "_Firmware"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
