using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Vendor of the package.
	/// </summary>
	[Serializable()]
	public class VendorElement : IElement
	{
		public string VendorValue { get; set; }

		public override bool Equals(object obj)
		{
			VendorElement o = obj as VendorElement;

			if (o == null)
				return false;

			return object.Equals(VendorValue, o.VendorValue);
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
			get { return "Vendor"; }
		}

		#endregion
	}
}
