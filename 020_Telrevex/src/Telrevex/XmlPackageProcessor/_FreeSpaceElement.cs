using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the free disk space compares as the operator says.
	/// </summary>
	[Serializable()]
	public class _FreeSpaceElement : IRule, IElement
	{
		public string DiskSpace { get; set; }
		public string OperatorFS { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_FreeSpaceElement o = obj as _FreeSpaceElement;

			if (o == null)
				return false;

			return object.Equals(DiskSpace, o.DiskSpace) &&
				object.Equals(OperatorFS, o.OperatorFS);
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
			get { return "_FreeSpace"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
