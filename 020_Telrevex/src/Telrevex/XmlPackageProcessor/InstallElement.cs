using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Install command: command lines or INF commands, with the return codes that mean success, failure or cancel.
	/// </summary>
	[Serializable()]
	public class InstallElement : IElement
	{
		public string RC { get; set; }
		public string RCfailure { get; set; }
		public string RCcancel { get; set; }
		public InstallType Type { get; set; }
		public Language Default { get; set; }
		public CmdlineElement[] Cmdline { get; set; }
		public INFCmdElement[] INFCmd { get; set; }

		public override bool Equals(object obj)
		{
			InstallElement o = obj as InstallElement;

			if (o == null)
				return false;

			return object.Equals(RC, o.RC) &&
				object.Equals(RCfailure, o.RCfailure) &&
				object.Equals(RCcancel, o.RCcancel) &&
				object.Equals(Type, o.Type) &&
				object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(Cmdline, o.Cmdline, false) &&
				Util.Misc.CompareArrays(INFCmd, o.INFCmd, false);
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
			get { return "Install"; }
		}

		#endregion
	}
}
