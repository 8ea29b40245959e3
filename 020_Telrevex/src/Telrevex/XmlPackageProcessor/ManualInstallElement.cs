using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Command lines for a manual install.
	/// </summary>
	[Serializable()]
	public class ManualInstallElement : IElement
	{
		public ManualInstallType Type { get; set; }
		public Language Default { get; set; }
		public CmdlineElement[] Cmdline { get; set; }

		public override bool Equals(object obj)
		{
			ManualInstallElement o = obj as ManualInstallElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type) &&
				object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(Cmdline, o.Cmdline, false);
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
			get { return "ManualInstall"; }
		}

		#endregion
	}
}
