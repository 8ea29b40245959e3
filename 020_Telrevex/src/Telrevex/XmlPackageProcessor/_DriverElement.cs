using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the driver (by service, file or hardware id) is at the date, level or version.
	/// </summary>
	[Serializable()]
	public class _DriverElement : IRule, IElement
	{
		public string ServiceName { get; set; }
		public string File { get; set; }
		public string[] HardwareID { get; set; }
		public bool HasDate { get; set; }
		public DateTime Date { get; set; }
		public string Level { get; set; }
		public string Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_DriverElement o = obj as _DriverElement;

			if (o == null)
				return false;

			return object.Equals(ServiceName, o.ServiceName) &&
				object.Equals(File, o.File) &&
				Util.Misc.CompareArrays(HardwareID, o.HardwareID, false) &&
				object.Equals(HasDate, o.HasDate) &&
				object.Equals(Date, o.Date) &&
				object.Equals(Level, o.Level) &&
				object.Equals(Version, o.Version);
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
			get { return "_Driver"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
