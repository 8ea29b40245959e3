using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A rule that encloses other rules (And, Or, Not, Require); the Rule of DetectInstall,
	/// Dependencies and SeverityOverride.
	/// </summary>
	[Serializable()]
	public abstract class LogicalElement : IRule, ILogicalEnclosure
	{
		private RuleList rules = new RuleList();

		public string[] Comment { get; set; }

		public RuleList Rules
		{
			get { return rules; }
			set { rules = value; }
		}

		public override bool Equals(object obj)
		{
			LogicalElement o = obj as LogicalElement;

			if (o == null || o.GetType() != GetType())
				return false;

			return object.Equals(Rules, o.Rules);
		}

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public abstract string ElementName { get; }

		public virtual RuleType RuleType
		{
			get { return RuleType.LogicalEnclosure; }
		}
	}
}
