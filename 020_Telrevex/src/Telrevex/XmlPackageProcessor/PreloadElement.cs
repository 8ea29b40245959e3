using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Preload information.
	/// </summary>
	[Serializable()]
	public class PreloadElement : IElement
	{
		public string Comment { get; set; }

		public override bool Equals(object obj)
		{
			PreloadElement o = obj as PreloadElement;

			if (o == null)
				return false;

			return true;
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
			get { return "Preload"; }
		}

		#endregion
	}
}
