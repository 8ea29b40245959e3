using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A registry value that holds the installed version.
	/// </summary>
	[Serializable()]
	public class DetectRegistryVersionElement : IElement
	{
		public string Redirect { get; set; }
		public string Key { get; set; }
		public string ValueName { get; set; }
		public string Version { get; set; }

		public override bool Equals(object obj)
		{
			DetectRegistryVersionElement o = obj as DetectRegistryVersionElement;

			if (o == null)
				return false;

			return object.Equals(Redirect, o.Redirect) &&
				object.Equals(Key, o.Key) &&
				object.Equals(ValueName, o.ValueName);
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
			get { return "Registry"; }
		}

		#endregion
	}
}
