using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the file is at the level or version.
	/// </summary>
	[Serializable()]
	public class _FileVersionElement : IRule, IElement
	{
		public string File { get; set; }
		public string Level { get; set; }
		public string Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_FileVersionElement o = obj as _FileVersionElement;

			if (o == null)
				return false;

			return object.Equals(File, o.File) &&
				object.Equals(Level, o.Level) &&
				object.Equals(Version, o.Version);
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
			get { return "_FileVersion"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
