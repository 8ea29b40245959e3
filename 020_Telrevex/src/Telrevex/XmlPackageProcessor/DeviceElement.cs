using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A device that an _Ioctl rule probes.
	/// </summary>
	[Serializable()]
	public class DeviceElement : IElement
	{
		public DeviceType Type { get; set; }
		public int Index { get; set; }
		public bool HasIndex { get; set; }
		public string Parameter { get; set; }

		public override bool Equals(object obj)
		{
			DeviceElement o = obj as DeviceElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type) &&
				object.Equals(Index, o.Index) &&
				object.Equals(HasIndex, o.HasIndex) &&
				object.Equals(Parameter, o.Parameter);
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
			get { return "Device"; }
		}

		#endregion
	}
}
