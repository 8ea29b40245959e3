using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A file of the package: name, SHA-256 (kept in CRC) and size.
	/// </summary>
	[Serializable()]
	public class FileElement : IElement
	{
		public Language Id { get; set; }
		public string Name { get; set; }
		public string CRC { get; set; }
		public long Size { get; set; }
		public RMLicenseCRCSizeType IsExist { get; set; }

		public override bool Equals(object obj)
		{
			FileElement o = obj as FileElement;

			if (o == null)
				return false;

			return object.Equals(Id, o.Id) &&
				object.Equals(Name, o.Name) &&
				object.Equals(CRC, o.CRC) &&
				object.Equals(Size, o.Size) &&
				object.Equals(IsExist, o.IsExist);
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
