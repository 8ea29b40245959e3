using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
	/// <summary>
	/// Contains the basic information about a localized document.
	/// </summary>
	public sealed class Document : Serialization<Document>
	{
		/// <summary>
		/// The ISO code for the language of this document.
		/// </summary>
		[JsonProperty("lang"), XmlAttribute(AttributeName = "lang")]
		public string Language { get; set; }

		/// <summary>
		/// The name that will be displayed in the UI for this document.
		/// </summary>
		[JsonProperty("displayName"), XmlAttribute(AttributeName = "displayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// The position of this document in the list of documents.
		/// </summary>
		[JsonProperty("order"), XmlAttribute(AttributeName = "order")]
		public int Order { get; set; }

		/// <summary>
		/// The list of files associated with this document.
		/// </summary>
		[JsonProperty("fileList")]
		public List<File> FileList { get; set; }

		/// <summary>
		/// Parameterless constructor kept so XmlSerializer can build instances.
		/// </summary>
		public Document()
		{
		}
	}

	/// <summary>
	/// FileList has no XmlAttribute, so in XML it is written as child elements, not an attribute.
	/// </summary>
	public sealed class File : Serialization<File>
	{
		/// <summary>
		/// The label of the file.
		/// </summary>
		[JsonProperty("label"), XmlAttribute(AttributeName = "label")]
		public string Label { get; set; }

		/// <summary>
		/// Whether the file is protected or not.
		/// </summary>
		[JsonProperty("isProtected"), XmlAttribute(AttributeName = "isProtected")]
		public bool IsProtected { get; set; }

		/// <summary>
		/// Relative path to the file.
		/// </summary>
		[JsonProperty("launchFile"), XmlAttribute(AttributeName = "launchFile")]
		public string LaunchFile { get; set; }
	}

	/// <summary>
	/// A labelled group of documents; DocumentList is written as elements in XML and stays null
	/// unless it is set.
	/// </summary>
	public sealed class Group : Serialization<Group>
	{
		/// <summary>
		/// Contains a list of documents.
		/// </summary>
		[JsonProperty("documentList")]
		public List<Document> DocumentList { get; set; }

		/// <summary>
		/// Label of the group used to display header text.
		/// </summary>
		[JsonProperty("label"), XmlAttribute(AttributeName = "label")]
		public string Label { get; set; }
	}
}
