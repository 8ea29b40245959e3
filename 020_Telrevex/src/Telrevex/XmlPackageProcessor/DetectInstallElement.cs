using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Rule that tells whether the package is installed.
	/// </summary>
	[Serializable()]
	public class DetectInstallElement : IElement
	{
		public string[] Comment { get; set; }
		public LogicalElement Rule { get; set; }

		public override bool Equals(object obj)
		{
			DetectInstallElement o = obj as DetectInstallElement;

			if (o == null)
				return false;

			return object.Equals(Rule, o.Rule);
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
			get { return "DetectInstall"; }
		}

		#endregion
	}
}
