using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Kind of package.
	/// </summary>
	[Serializable()]
	public class PackageTypeElement : IElement
	{
		public PackageType Type { get; set; }

		public override bool Equals(object obj)
		{
			PackageTypeElement o = obj as PackageTypeElement;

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
			get { return "PackageType"; }
		}

		#endregion
	}
}
