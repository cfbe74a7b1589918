using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml
{
    /// <summary>
    /// All members are static and parse the string again on each call. Failures are reported as
    /// false or null, never as exceptions.
    /// </summary>
    public class StandardBusinessDocumentParser
    {
        // Standard Business Document Header namespace
        private const string SbdNamespace = "http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader";

        // UBL 2.1 Invoice namespace  
        private const string InvoiceNamespace = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";

        // UBL 2.1 CreditNote namespace
        private const string CreditNoteNamespace = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";

        /// <summary>
        /// Checks if the XML document is a Standard Business Document with UBL Invoice/CreditNote
        /// </summary>
        /// <param name="xml">XML content as string</param>
        /// <returns>True if valid SBD format</returns>
        public static bool IsStandardBusinessDocument(string xml)
        {
            // Null, empty and whitespace-only input is rejected before any parsing.
            if (string.IsNullOrWhiteSpace(xml))
                return false;

            try
            {
                var document = XDocument.Parse(xml);
                var rootElement = document.Root;

                // Both the local name and the exact namespace must match. A root named
                // StandardBusinessDocument in any other namespace is rejected.
                if (rootElement == null)
                    return false;

                // Check if root element is StandardBusinessDocument with correct namespace
                return rootElement.Name.LocalName == "StandardBusinessDocument" &&
                       rootElement.Name.NamespaceName == SbdNamespace;
            }
            catch (XmlException)
            {
                // Malformed XML is reported the same way as a well-formed document of another
                // type.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the XML document is a valid SBD that contains Invoice or CreditNote
        /// </summary>
        /// <param name="xml">XML content as string</param>
        /// <returns>True if valid SBD with Invoice/CreditNote</returns>
        public static bool IsValidStandardBusinessDocument(string xml)
        {
            // The root must already be an SBD before the header and payload are looked for. The
            // string is parsed again below.
            if (!IsStandardBusinessDocument(xml))
                return false;

            try
            {
                var document = XDocument.Parse(xml);

                // Check for SBD header
                var sbdHeader = document.Descendants(XName.Get("StandardBusinessDocumentHeader", SbdNamespace))
                                      .FirstOrDefault();

                // Descendants searches at any depth, so the header does not have to be a direct
                // child of the root.
                if (sbdHeader == null)
                    return false;

                // Check for Invoice or CreditNote
                bool hasInvoice = document.Descendants(XName.Get("Invoice", InvoiceNamespace)).Any();
                // Either payload type is enough, and a document containing both also passes.
                bool hasCreditNote = document.Descendants(XName.Get("CreditNote", CreditNoteNamespace)).Any();

                return hasInvoice || hasCreditNote;
            }
            catch (XmlException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts the Invoice or CreditNote element from SBD XML
        /// </summary>
        /// <param name="sbdXml">Standard Business Document XML</param>
        /// <returns>Invoice or CreditNote XML element, null if not found</returns>
        public static XElement ExtractInvoiceOrCreditNote(string sbdXml)
        {
            // Unlike the Is methods, null is not checked up front. Parse throws on it, and the
            // general catch turns that into null.
            try
            {
                var document = XDocument.Parse(sbdXml);

                // First try to find Invoice
                var invoice = document.Descendants(XName.Get("Invoice", InvoiceNamespace)).FirstOrDefault();
                // Invoice takes precedence over CreditNote when both are present. Within each
                // type, the first one in document order wins.
                if (invoice != null)
                {
                    return invoice;
                }

                // If no invoice, try CreditNote
                var creditNote = document.Descendants(XName.Get("CreditNote", CreditNoteNamespace)).FirstOrDefault();
                if (creditNote != null)
                {
                    return creditNote;
                }

                return null;
            }
            catch (XmlException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts the Invoice or CreditNote XML as string
        /// </summary>
        /// <param name="sbdXml">Standard Business Document XML as string</param>
        /// <returns>Invoice or CreditNote XML as string, null if not found</returns>
        public static string ExtractInvoiceOrCreditNoteAsString(string sbdXml)
        {
            try
            {
                var element = ExtractInvoiceOrCreditNote(sbdXml);
                return element?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts Invoice or CreditNote and returns it as XmlDocument
        /// </summary>
        /// <param name="sbdXml">Standard Business Document XML</param>
        /// <returns>XmlDocument containing Invoice or CreditNote, null if not found</returns>
        public static XmlDocument ExtractInvoiceOrCreditNoteAsXmlDocument(string sbdXml)
        {
            try
            {
                var invoiceOrCreditNote = ExtractInvoiceOrCreditNote(sbdXml);
                if (invoiceOrCreditNote == null)
                    return null;

                var xmlDoc = new XmlDocument();
                // The reader covers only the payload subtree, so the resulting document's root is
                // the Invoice or CreditNote, not the SBD envelope.
                using (var reader = invoiceOrCreditNote.CreateReader())
                {
                    xmlDoc.Load(reader);
                }

                return xmlDoc;
            }
            catch (XmlException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines the document type (Invoice or CreditNote)
        /// </summary>
        /// <param name="sbdXml">Standard Business Document XML</param>
        /// <returns>Document type string, null if not found</returns>
        public static string GetDocumentType(string sbdXml)
        {
            try
            {
                var document = XDocument.Parse(sbdXml);

                // Uses the same precedence as ExtractInvoiceOrCreditNote, so the reported type
                // matches the element that would be extracted.
                if (document.Descendants(XName.Get("Invoice", InvoiceNamespace)).Any())
                    return "Invoice";

                if (document.Descendants(XName.Get("CreditNote", CreditNoteNamespace)).Any())
                    return "CreditNote";

                return null;
            }
            catch (XmlException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
