using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Release date of the package (yyyy-MM-dd).
	/// </summary>
	[Serializable()]
	public class ReleaseDateElement : IElement
	{
		public DateTime Date { get; set; }

		public override bool Equals(object obj)
		{
			ReleaseDateElement o = obj as ReleaseDateElement;

			if (o == null)
				return false;

			return object.Equals(Date, o.Date);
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
			get { return "ReleaseDate"; }
		}

		#endregion
	}
}
