/*
 * Wraps the static XDocument Load and Parse calls and the instance Save call, so XML loading and
 * saving can go through the IXDocumentWrapper interface.
 */
using System.Xml;
using System.Xml.Linq;

namespace GarneVel.SystemUpdateAddin.Wrappers
{
    public class XDocumentWrapper : IXDocumentWrapper
    {
        public XDocument Load(XmlReader reader)
        {
            return XDocument.Load(reader);
        }
        public XDocument Parse(string text)
        {
            return XDocument.Parse(text);
        }
        public void Save(XDocument xdoc, string fileName)
        {
            xdoc.Save(fileName);
        }
    }
}
