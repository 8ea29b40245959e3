using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Applications that the package targets.
	/// </summary>
	[Serializable()]
	public class TargetAppsElement : IElement
	{
		public string[] Names { get; set; }

		public override bool Equals(object obj)
		{
			TargetAppsElement o = obj as TargetAppsElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Names, o.Names, false);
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
			get { return "TargetApps"; }
		}

		#endregion
	}
}
