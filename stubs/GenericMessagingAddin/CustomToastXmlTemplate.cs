// Stand-in for the toast library Evritra.Modern.Notifications: the template that carries a toast's
// own XML (as Windows.Data.Xml.Dom.XmlDocument would be handed to the toast API).
using System.Xml;

namespace Evritra.Modern.Notifications.Toast.Templates
{
    public class CustomToastXmlTemplate
    {
        private readonly XmlDocument _xml;

        public CustomToastXmlTemplate(XmlDocument xml)
        {
            _xml = xml;
        }

        public XmlDocument GetXml()
        {
            return _xml;
        }
    }
}
