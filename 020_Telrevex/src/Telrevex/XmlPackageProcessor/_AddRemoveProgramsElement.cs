using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Holds when a program with one of the ids is installed.
	/// </summary>
	[Serializable()]
	public class _AddRemoveProgramsElement : IRule, IElement
	{
		public string[] Id { get; set; }
		public string[] Comment { get; set; }

		public override bool Equals(object obj)
		{
			_AddRemoveProgramsElement o = obj as _AddRemoveProgramsElement;

			if (o == null)
				return false;

			return Util.Misc.CompareArrays(Id, o.Id, false);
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
			get { return "_AddRemovePrograms"; }
		}

		public RuleType RuleType
		{
			get { return RuleType.Method; }
		}

		#endregion
	}
}
