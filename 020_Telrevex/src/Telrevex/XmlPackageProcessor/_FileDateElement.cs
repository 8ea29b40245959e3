using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when the file date compares as the operator says.
	/// </summary>
	[Serializable()]
	public class _FileDateElement : IRule, IElement
	{
		public string File { get; set; }
		public DateTime[] Date { get; set; }
		public short[] TimeZone { get; set; }
		public string OperatorDT { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_FileDateElement o = obj as _FileDateElement;

			if (o == null)
				return false;

			return object.Equals(File, o.File) &&
				Util.Misc.CompareArrays(Date, o.Date, false) &&
				Util.Misc.CompareArrays(TimeZone, o.TimeZone, false) &&
				object.Equals(OperatorDT, o.OperatorDT);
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
			get { return "_FileDate"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
