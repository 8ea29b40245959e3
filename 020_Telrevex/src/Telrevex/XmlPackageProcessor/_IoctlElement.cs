using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the devices answer.
	/// </summary>
	[Serializable()]
	public class _IoctlElement : IRule, IElement
	{
		public DeviceElement[] Devices { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_IoctlElement o = obj as _IoctlElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Devices, o.Devices, false);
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
			get { return "_Ioctl"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
