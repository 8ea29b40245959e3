/*
 * Defines two XML-serializable package elements, a localized title and a radio option, each with a
 * default language attribute and an array of child text elements. Equality compares the default
 * language, the order where present, and the child arrays through Misc.CompareArrays. ToString
 * returns the element's XML produced by XmlEngine.
 */
using System;
using System.Xml.Serialization;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class TitleElement : IElement
	{
		private Language def;
		private DescElement[] descs;

		[XmlAttribute("default")]
		public Language Default
		{
			get { return this.def; }
			set { this.def = value; }
		}

		[XmlElement("Desc")]
		public DescElement[] Descs
		{
			get { return this.descs; }
			set { this.descs = value; }
		}

		public override bool Equals(object obj)
		{
			TitleElement te = obj as TitleElement;
			bool eqFlag = false;

			if (te != null)
				eqFlag = ((this.Default == te.Default) && (Misc.CompareArrays(this.Descs, te.Descs, false)));

			return eqFlag;
		}
		
		public override string ToString()
		{
			return XmlEngine.GetXml(this);
        }

		/// <summary>
		/// Hash based on the default language, consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			// Only Default is hashed, so equal titles always share a hash, while titles that
			// differ only in their descriptions collide.
			return this.Default.GetHashCode();
		}

		#region IElement Members
		public string ElementName
		{
			get { return "Title"; }
		}
		#endregion
	}

	[Serializable]
	public class RadioOptionElement : IElement
	{
		private Language def;
		private TextElement[] texts;
		private int order;

		[XmlAttribute("default")]
		public Language Default
		{
			get { return this.def; }
			set { this.def = value; }
		}

		/// <summary>
		/// The property is named Descs but maps to Text child elements, not Desc.
		/// </summary>
		[XmlElement("Text")]
		public TextElement[] Descs
		{
			get { return this.texts; }
			set { this.texts = value; }
		}

		[XmlAttribute("order")]
		public int Order
		{
			get { return this.order; }
			set { this.order = value; }
		}

		public override bool Equals(object obj)
		{
			RadioOptionElement te = obj as RadioOptionElement;
			bool eqFlag = false;

			if (te != null)
				eqFlag = ((this.Default == te.Default) && (this.Order == te.Order) && (Misc.CompareArrays(this.Descs, te.Descs, false)));

			return eqFlag;
		}
		
		public override string ToString()
		{
           return XmlEngine.GetXml(this);
        }

      public override int GetHashCode()
		{
			// Combines Default's hash with Order using XOR; both values also take part in Equals,
			// so equal options hash alike.
			return this.Default.GetHashCode() ^ this.Order;
		}
#region IElement Members
		public string ElementName
		{
			get { return "RadioOption"; }
		}
#endregion
	}
}
