using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Where to read the installed version from; Type picks the list.
	/// </summary>
	[Serializable()]
	public class DetectVersionElement : IElement
	{
		public DetectVersionType Type { get; set; }
		public bool ShowFlag { get; set; }
		public DetectFileVersionElement[] DetectFileVersion { get; set; }
		public DetectInfVersionElement[] DetectInfVersion { get; set; }
		public DetectRegistryVersionElement[] DetectRegistryVersion { get; set; }
		public DetectServiceVersionElement[] DetectServiceVersion { get; set; }

		public override bool Equals(object obj)
		{
			DetectVersionElement o = obj as DetectVersionElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type) &&
				object.Equals(ShowFlag, o.ShowFlag) &&
				Util.Misc.CompareArrays(DetectFileVersion, o.DetectFileVersion, false) &&
				Util.Misc.CompareArrays(DetectInfVersion, o.DetectInfVersion, false) &&
				Util.Misc.CompareArrays(DetectRegistryVersion, o.DetectRegistryVersion, false) &&
				Util.Misc.CompareArrays(DetectServiceVersion, o.DetectServiceVersion, false);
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
			get { return "DetectVersion"; }
		}

		#endregion
	}
}
