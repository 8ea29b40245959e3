using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the memory size compares as the operator says.
	/// </summary>
	[Serializable()]
	public class _MemDetectElement : IRule, IElement
	{
		public string Memory { get; set; }
		public string OperatorMD { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_MemDetectElement o = obj as _MemDetectElement;

			if (o == null)
				return false;

			return object.Equals(Memory, o.Memory) &&
				object.Equals(OperatorMD, o.OperatorMD);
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
			get { return "_MemDetect"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
