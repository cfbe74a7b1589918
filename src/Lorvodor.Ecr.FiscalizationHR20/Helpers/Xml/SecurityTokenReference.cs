/*
 * Supplies a KeyInfo clause that writes a WS-Security SecurityTokenReference whose Reference
 * points, by a same-document fragment URI, to an X.509 v3 token carrying the given id. The
 * elements are created in the supplied document so they can be placed inside it. LoadXml does
 * nothing, so the clause is only written and never read back.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml
{
    public class SecurityTokenReference : KeyInfoClause
    {
        private readonly string _id;
        private readonly XmlDocument _doc;

        public SecurityTokenReference(string id, XmlDocument doc)
        {
            _id = id;
            _doc = doc;
        }

        public override XmlElement GetXml()
        {
            var tokenReference = _doc.CreateElement("wsse", "SecurityTokenReference",
                "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            var reference = _doc.CreateElement("wsse", "Reference",
                "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            // For example, id "X509-1" gives the URI "#X509-1", which must equal the wsu:Id on the
            // token element.
            reference.SetAttribute("URI", "#" + _id);
            reference.SetAttribute("ValueType",
                "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
            tokenReference.AppendChild(reference);
            return tokenReference;
        }

        public override void LoadXml(XmlElement element)
        {
        }
    }
}
