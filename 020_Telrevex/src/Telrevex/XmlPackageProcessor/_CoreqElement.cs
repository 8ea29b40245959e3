using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the named co-requisite package is at the level or version.
	/// </summary>
	[Serializable()]
	public class _CoreqElement : IRule, IElement
	{
		public string Name { get; set; }
		public string Level { get; set; }
		public string Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_CoreqElement o = obj as _CoreqElement;

			if (o == null)
				return false;

			return object.Equals(Name, o.Name) &&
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
			get { return "_Coreq"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
