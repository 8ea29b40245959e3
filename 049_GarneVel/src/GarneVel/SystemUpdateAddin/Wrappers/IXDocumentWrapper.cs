/*
 * Substitutable seam over XDocument loading, parsing and saving to a file.
 */
using System.Xml;
using System.Xml.Linq;

namespace GarneVel.SystemUpdateAddin.Wrappers
{
    public interface IXDocumentWrapper
    {
        XDocument Load(XmlReader reader);
        XDocument Parse(string text);
        void Save(XDocument xdoc, string fileName);
    }
}
