using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the registry value equals KeyValue or is at the level or version.
	/// </summary>
	[Serializable()]
	public class _RegistryKeyValueElement : IRule, IElement
	{
		public KeyType Type { get; set; }
		public string Key { get; set; }
		public string KeyName { get; set; }
		public string KeyValue { get; set; }
		public string Level { get; set; }
		public string Version { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_RegistryKeyValueElement o = obj as _RegistryKeyValueElement;

			if (o == null)
				return false;

			return object.Equals(Type, o.Type) &&
				object.Equals(Key, o.Key) &&
				object.Equals(KeyName, o.KeyName) &&
				object.Equals(KeyValue, o.KeyValue) &&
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
			get { return "_RegistryKeyValue"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
