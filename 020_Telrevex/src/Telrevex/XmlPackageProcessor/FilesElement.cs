using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Files of the package, by list.
	/// </summary>
	[Serializable()]
	public class FilesElement : IElement
	{
		public FileList Installers { get; set; }
		public FileList Readmes { get; set; }
		public FileList Licenses { get; set; }
		public FileList Externals { get; set; }
		public FileList AppIcons { get; set; }

		public override bool Equals(object obj)
		{
			FilesElement o = obj as FilesElement;

			if (o == null)
				return false;

			return object.Equals(Installers, o.Installers) &&
				object.Equals(Readmes, o.Readmes) &&
				object.Equals(Licenses, o.Licenses) &&
				object.Equals(Externals, o.Externals) &&
				object.Equals(AppIcons, o.AppIcons);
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
			get { return "Files"; }
		}

		#endregion
	}
}
