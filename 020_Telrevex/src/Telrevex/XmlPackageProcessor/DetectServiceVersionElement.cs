using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A service whose driver version is the installed version.
	/// </summary>
	[Serializable()]
	public class DetectServiceVersionElement : IElement
	{
		public string ServiceName { get; set; }
		public string Version { get; set; }

		public override bool Equals(object obj)
		{
			DetectServiceVersionElement o = obj as DetectServiceVersionElement;

			if (o == null)
				return false;

			return object.Equals(ServiceName, o.ServiceName);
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
			get { return "ServiceName"; }
		}

		#endregion
	}
}
