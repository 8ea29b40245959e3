using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Reboot behaviour after install (type attribute holds the number of the RebootType).
	/// </summary>
	[Serializable()]
	public class RebootElement : IElement
	{
		public RebootType Type { get; set; }

		public override bool Equals(object obj)
		{
			RebootElement o = obj as RebootElement;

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
			get { return "Reboot"; }
		}

		#endregion
	}
}
