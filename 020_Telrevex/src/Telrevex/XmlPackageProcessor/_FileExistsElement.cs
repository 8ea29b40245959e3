using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the file exists.
	/// </summary>
	[Serializable()]
	public class _FileExistsElement : IRule, IElement
	{
		public string File { get; set; }
		public string[] OrComment { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_FileExistsElement o = obj as _FileExistsElement;

			if (o == null)
				return false;

			return object.Equals(File, o.File);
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
			get { return "_FileExists"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
