using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The rules given directly under DetectInstall, Dependencies or SeverityOverride, with no
	/// And/Or/Not around them: all must hold. With no rules it is skipped.
	/// </summary>
	[Serializable()]
	public class RequireElement : LogicalElement
	{
		public override string ElementName
		{
			get { return "Require"; }
		}

		public override RuleType RuleType
		{
			get { return RuleType.Require; }
		}
	}
}
