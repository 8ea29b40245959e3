using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Brand of machines the package is for.
	/// </summary>
	[Serializable()]
	public class BrandElement : IElement
	{
		public Brand Type { get; set; }

		public override bool Equals(object obj)
		{
			BrandElement o = obj as BrandElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type);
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
			get { return "Brand"; }
		}

		#endregion
	}
}
