using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Disk space, in bytes, that the install needs.
	/// </summary>
	[Serializable()]
	public class DiskSpaceNeededElement : IElement
	{
		public long Space { get; set; }

		public override bool Equals(object obj)
		{
			DiskSpaceNeededElement o = obj as DiskSpaceNeededElement;

			if (o == null)
				return false;

			return object.Equals(Space, o.Space);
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
			get { return "DiskSpaceNeeded"; }
		}

		#endregion
	}
}
