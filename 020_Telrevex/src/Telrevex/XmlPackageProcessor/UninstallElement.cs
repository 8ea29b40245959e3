using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Uninstall: command lines, PnP ids or commands.
	/// </summary>
	[Serializable()]
	public class UninstallElement : IElement
	{
		public string RC { get; set; }
		public UninstallType Type { get; set; }
		public Language Default { get; set; }
		public CmdlineElement[] Cmdline { get; set; }
		public string[] PNPID { get; set; }
		public string[] Command { get; set; }

		public override bool Equals(object obj)
		{
			UninstallElement o = obj as UninstallElement;

			if (o == null)
				return false;

			return object.Equals(RC, o.RC) &&
				object.Equals(Type, o.Type) &&
				object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(Cmdline, o.Cmdline, false) &&
				Util.Misc.CompareArrays(PNPID, o.PNPID, false) &&
				Util.Misc.CompareArrays(Command, o.Command, false);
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
			get { return "Uninstall"; }
		}

		#endregion
	}
}
