using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the hard disk model is at the level or version.
	/// </summary>
	[Serializable()]
	public class _HDDElement : IRule, IElement
	{
		public string Model { get; set; }
		public string[] Level { get; set; }
		public string[] Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_HDDElement o = obj as _HDDElement;

			if (o == null)
				return false;

			return object.Equals(Model, o.Model) &&
				Util.Misc.CompareArrays(Level, o.Level, false) &&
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
			get { return "_HDD"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
