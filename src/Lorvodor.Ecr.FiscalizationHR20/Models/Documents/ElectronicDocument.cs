using System;
using System.Linq;
using System.Xml.Serialization;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml;

namespace Lorvodor.Ecr.FiscalizationHR20.Models.Documents
{
    /// <summary>
    /// Wraps one UBL Invoice or CreditNote; DocumentType tells which of the two fields is meant.
    /// </summary>
    public class ElectronicDocument
    {
        private InvoiceType _invoice;
        private CreditNoteType _creditNote;
        private DocumentTypeEnum _documentType;
        private string _documentIdentifier;

        public ElectronicDocument(DocumentTypeEnum documentType)
        {
            _documentType = documentType;

            // Only Invoice and CreditNote are accepted; any other type throws before the object is
            // usable.
            if (documentType == DocumentTypeEnum.Invoice)
            {
                _invoice = new InvoiceType();
            }
            else if (documentType == DocumentTypeEnum.CreditNote)
            {
                _creditNote = new CreditNoteType();
            }
            else
            {
                throw new ArgumentException("Invalid document type for OutgoingInvoice. Must be Invoice or CreditNote.");
            }
        }

        /// <summary>
        /// Creates an ElectronicDocument from an InvoiceType
        /// </summary>
        /// <param name="invoice">The invoice type to wrap</param>
        public ElectronicDocument(InvoiceType invoice)
        {
            _documentType = DocumentTypeEnum.Invoice;
            // The passed instance is stored, not copied, and null is not checked.
            _invoice = invoice;
        }

        /// <summary>
        /// Creates an ElectronicDocument from a CreditNoteType
        /// </summary>
        /// <param name="creditNote">The credit note type to wrap</param>
        public ElectronicDocument(CreditNoteType creditNote)
        {
            _documentType = DocumentTypeEnum.CreditNote;
            _creditNote = creditNote;
        }

        /// <summary>
        /// Creates an ElectronicDocument by deserializing from an XML string
        /// </summary>
        /// <param name="xmlString">The XML string to deserialize</param>
        /// <param name="excludeSignature">Whether to exclude UBL extensions containing signature</param>
        public ElectronicDocument(string xmlString, bool excludeSignature = false)
        {
            // The document type comes from the XML root element, not from a parameter.
            DeserializeFromXmlString(xmlString, excludeSignature);
        }

        /// <summary>
        /// Creates an ElectronicDocument by deserializing from a byte array
        /// </summary>
        /// <param name="xmlBytes">The byte array containing XML data</param>
        /// <param name="excludeSignature">Whether to exclude UBL extensions containing signature</param>
        public ElectronicDocument(byte[] xmlBytes, bool excludeSignature = false)
        {
            DeserializeFromByteArray(xmlBytes, excludeSignature);
        }

        private ElectronicDocument()
        {
        }

        /// <summary>
        /// Gets the invoice document if this is an invoice type
        /// </summary>
        public InvoiceType Invoice => _invoice;

        /// <summary>
        /// Gets the credit note document if this is a credit note type
        /// </summary>
        public CreditNoteType CreditNote => _creditNote;

        /// <summary>
        /// Gets the document type
        /// </summary>
        public DocumentTypeEnum DocumentType => _documentType;

        public string DocumentIdentifier
        {
            get => _documentIdentifier;
            // Not part of the XML; serialization never writes it and deserialization never sets
            // it.
            set => _documentIdentifier = value;
        }

        /// <summary>
        /// Serializes the document to an XML string
        /// </summary>
        /// <returns>XML string representation of the document</returns>
        public string SerializeToXmlString()
        {
            if (_documentType == DocumentTypeEnum.Invoice)
            {
                return XmlHelper.SerializeUblToXmlString(_invoice);
            }
            else if (_documentType == DocumentTypeEnum.CreditNote)
            {
                return XmlHelper.SerializeUblToXmlString(_creditNote);
            }
            else
            {
                throw new InvalidOperationException("Invalid document type for serialization. Must be Invoice or CreditNote.");
            }
        }

        /// <summary>
        /// Deserializes an XML string into this document instance
        /// </summary>
        /// <param name="xmlString">The XML string to deserialize</param>
        /// <param name="excludeSignature">Whether to exclude UBL extensions containing signature</param>
        public void DeserializeFromXmlString(string xmlString, bool excludeSignature = false)
        {
            // Whitespace-only input is rejected as well, before any parsing.
            if (string.IsNullOrWhiteSpace(xmlString))
            {
                throw new ArgumentException("UBL XML cannot be null or empty");
            }

            try
            {
                // Clean the XML first to remove empty elements
                string cleanedXml = XmlCleanupHelper.RemoveEmptyNodes(xmlString);

                // Optionally exclude UBL extensions (containing digital signatures)
                if (excludeSignature)
                {
                    var doc = System.Xml.Linq.XDocument.Parse(cleanedXml);
                    // Matched by local name, so any namespace prefix works. ToList is needed
                    // because removing nodes while enumerating Descendants breaks the iteration.
                    var ublExtensionsToRemove = doc.Descendants()
                        .Where(e => e.Name.LocalName == "UBLExtension")
                        .ToList();

                    foreach (var extension in ublExtensionsToRemove)
                    {
                        var extensionContent = extension.Elements()
                            .FirstOrDefault(e => e.Name.LocalName == "ExtensionContent");

                        // Extensions whose content holds HRFISK20Data are kept. Every other
                        // extension is dropped, including one with no ExtensionContent.
                        if (extensionContent == null || !extensionContent.Elements().Any(e => e.Name.LocalName == "HRFISK20Data"))
                        {
                            extension.Remove();
                        }
                    }

                    // Re-emitted text has no XML declaration; it is parsed again below.
                    cleanedXml = doc.ToString();
                }

                // Need to determine if we're dealing with a StandardBusinessDocument parent or direct UBL
                var xmlDoc = System.Xml.Linq.XDocument.Parse(cleanedXml);
                // The root's local name decides the path; namespaces are ignored in the
                // comparison.
                string rootElement = xmlDoc.Root?.Name.LocalName;

                // Check if we need to extract from StandardBusinessDocument
                if (rootElement == "StandardBusinessDocument")
                {
                    // Extract the invoice or credit note as a string
                    string extracted = StandardBusinessDocumentParser.ExtractInvoiceOrCreditNoteAsString(cleanedXml);
                    // An envelope without an Invoice or CreditNote fails here rather than as an
                    // unknown root.
                    if (string.IsNullOrWhiteSpace(extracted))
                    {
                        throw new InvalidOperationException("StandardBusinessDocument does not contain a valid Invoice or CreditNote");
                    }

                    // Parse the extracted document to determine its type
                    xmlDoc = System.Xml.Linq.XDocument.Parse(extracted);
                    rootElement = xmlDoc.Root?.Name.LocalName;
                    // From here on only the inner document is deserialized; the envelope data is
                    // discarded.
                    cleanedXml = extracted;
                }

                // Deserialize based on document type
                if (rootElement == "Invoice")
                {
                    // XmlSerializer's type-only constructor caches its generated code, so creating
                    // one per call is not recompiled each time.
                    var serializer = new XmlSerializer(typeof(InvoiceType));
                    using (var reader = new System.IO.StringReader(cleanedXml))
                    {
                        _documentType = DocumentTypeEnum.Invoice;
                        _invoice = (InvoiceType)serializer.Deserialize(reader);
                    }
                }
                else if (rootElement == "CreditNote")
                {
                    var serializer = new XmlSerializer(typeof(CreditNoteType));
                    using (var reader = new System.IO.StringReader(cleanedXml))
                    {
                        _documentType = DocumentTypeEnum.CreditNote;
                        _creditNote = (CreditNoteType)serializer.Deserialize(reader);
                    }
                }
                else
                {
                    throw new InvalidOperationException($"Unknown UBL document type: {rootElement}");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Deserializes an XML document from a byte array
        /// </summary>
        /// <param name="xmlBytes">The byte array containing XML data</param>
        /// <param name="excludeUblExtensions">If true, removes UBL extensions containing digital signatures</param>
        public void DeserializeFromByteArray(byte[] xmlBytes, bool excludeUblExtensions = false)
        {
            // An empty array is rejected here, before decoding.
            if (xmlBytes == null || xmlBytes.Length == 0)
            {
                throw new ArgumentException("UBL XML byte array cannot be null or empty");
            }

            // Convert byte array to string
            string xmlString = System.Text.Encoding.UTF8.GetString(xmlBytes);

            // Remove BOM if present
            if (xmlString.Length > 0 && xmlString[0] == '\uFEFF')
            {
                // UTF8.GetString keeps a leading byte-order mark as U+FEFF, which would otherwise
                // reach the parser as text before the root.
                xmlString = xmlString.Substring(1);
            }

            // Bytes are always decoded as UTF-8, whatever encoding the XML declaration names.
            DeserializeFromXmlString(xmlString, excludeUblExtensions);
        }
    }
}
