using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when an optical drive of the type or name is present.
	/// </summary>
	[Serializable()]
	public class _OpticalDriveDetectionElement : IRule, IElement
	{
		public string[] DriveType { get; set; }
		public string[] DeviceName { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_OpticalDriveDetectionElement o = obj as _OpticalDriveDetectionElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(DriveType, o.DriveType, false) &&
				Util.Misc.CompareArrays(DeviceName, o.DeviceName, false);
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
			get { return "_OpticalDriveDetection"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
