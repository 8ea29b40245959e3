using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A file whose version is the installed version.
	/// </summary>
	[Serializable()]
	public class DetectFileVersionElement : IElement
	{
		public string Redirect { get; set; }
		public string FilePath { get; set; }
		public string Version { get; set; }

		public override bool Equals(object obj)
		{
			DetectFileVersionElement o = obj as DetectFileVersionElement;

			if (o == null)
				return false;

			return object.Equals(Redirect, o.Redirect) &&
				object.Equals(FilePath, o.FilePath);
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
			get { return "File"; }
		}

		#endregion
	}
}
