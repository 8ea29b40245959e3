using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Command that extracts the package files.
	/// </summary>
	[Serializable()]
	public class ExtractCommandElement : IElement
	{
		public string Command { get; set; }

		public override bool Equals(object obj)
		{
			ExtractCommandElement o = obj as ExtractCommandElement;

			if (o == null)
				return false;

			return object.Equals(Command, o.Command);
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
			get { return "ExtractCommand"; }
		}

		#endregion
	}
}
