/*
 * XML checks: whether a string parses, and whether a file or a loaded XmlDocument is signed.
 */
using System.Xml;

namespace GenericMessagingAddin.Services.Repositories.Config
{
    public interface IXmlValidator
    {
        bool TryParseXml(string xml);
        bool IsXmlSigned(string filePath);
        bool IsXmlSigned(XmlDocument doc);
    }
}
