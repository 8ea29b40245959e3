using System;

namespace Telrevex.Mapping
{
	/// <summary>
	/// The operating system as the machine gathering (eGather) names it; the key of MappingParser.OSs.
	/// </summary>
	public class OSeGatherer
	{
		public string OSTvtia { get; set; }

		public override bool Equals(object obj)
		{
			OSeGatherer other = obj as OSeGatherer;
			return other != null && string.Equals(this.OSTvtia?.Trim(), other.OSTvtia?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return (this.OSTvtia ?? string.Empty).Trim().ToUpperInvariant().GetHashCode();
		}

		public override string ToString()
		{
			return this.OSTvtia;
		}
	}
}
