using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Rule that the system must meet before the package applies.
	/// </summary>
	[Serializable()]
	public class DependenciesElement : IElement
	{
		public string[] Comment { get; set; }
		public LogicalElement Rule { get; set; }

		public override bool Equals(object obj)
		{
			DependenciesElement o = obj as DependenciesElement;

			if (o == null)
				return false;

			return object.Equals(Rule, o.Rule);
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
			get { return "Dependencies"; }
		}

		#endregion
	}
}
