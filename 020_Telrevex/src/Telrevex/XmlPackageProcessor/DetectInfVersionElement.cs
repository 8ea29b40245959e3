using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A PnP id whose driver version is the installed version.
	/// </summary>
	[Serializable()]
	public class DetectInfVersionElement : IElement
	{
		public string PnPID { get; set; }
		public string Version { get; set; }

		public override bool Equals(object obj)
		{
			DetectInfVersionElement o = obj as DetectInfVersionElement;

			if (o == null)
				return false;

			return object.Equals(PnPID, o.PnPID);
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

		#endregion
	}
}
