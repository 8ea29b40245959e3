using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the embedded controller is at the level or version.
	/// </summary>
	[Serializable()]
	public class _EmbeddedControllerVersionElement : IRule, IElement
	{
		public string[] Level { get; set; }
		public string[] Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_EmbeddedControllerVersionElement o = obj as _EmbeddedControllerVersionElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Level, o.Level, false) &&
				Util.Misc.CompareArrays(Version, o.Version, false);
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
			get { return "_EmbeddedControllerVersion"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
