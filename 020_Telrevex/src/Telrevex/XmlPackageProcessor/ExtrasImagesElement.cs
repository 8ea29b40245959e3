using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Sample images of the package.
	/// </summary>
	[Serializable()]
	public class ExtrasImagesElement : IElement
	{
		public Language Default { get; set; }
		public FileElement[] ImageFiles { get; set; }

		public override bool Equals(object obj)
		{
			ExtrasImagesElement o = obj as ExtrasImagesElement;

			if (o == null)
				return false;

			return object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(ImageFiles, o.ImageFiles, false);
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
			get { return "ExtrasImages"; }
		}

		#endregion
	}
}
