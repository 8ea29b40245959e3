using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// More-information links in several languages.
	/// </summary>
	[Serializable()]
	public class URLElement : IElement
	{
		public Language Default { get; set; }
		public UrlTextElement[] Descs { get; set; }

		public override bool Equals(object obj)
		{
			URLElement o = obj as URLElement;

			if (o == null)
				return false;

			return object.Equals(Default, o.Default) &&
				Util.Misc.CompareArrays(Descs, o.Descs, false);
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
			get { return "URL"; }
		}

		#endregion
	}
}
