/*
 * Extends SignedXml so that reference URIs can resolve to elements identified by a wsu:Id
 * attribute. The base lookup is tried first, and the WS-Security utility namespace is searched
 * only when it finds nothing.
 */
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml
{
    public class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument doc) : base(doc)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            var elem = base.GetIdElement(document, idValue);
            if (elem != null)
                return elem;

            var nsManager = new XmlNamespaceManager(document.NameTable);
            nsManager.AddNamespace("wsu",
                "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            // The XPath picks every element that has a wsu:Id, and the first one in document order
            // whose value matches exactly is returned.
            foreach (XmlElement element in document.SelectNodes("//*[@wsu:Id]", nsManager))
            {
                if (element.GetAttribute("Id", nsManager.LookupNamespace("wsu")) == idValue)
                    return element;
            }
            return null;
        }
    }
}
