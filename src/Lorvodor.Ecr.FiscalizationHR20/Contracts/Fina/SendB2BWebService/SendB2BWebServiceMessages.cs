/*
 * Defines the XmlSerializer contract classes for the certificate-based FINA B2B operations: an
 * echo check, sending an outgoing invoice, and sending an outgoing invoice for reporting. Each
 * request pairs a supplier header with a Data element. Each reply carries a MessageAck, and only
 * the send reply adds a processing result that names the accepted invoice or the error. Root and
 * nested types sit in their operation's own namespace, while the header and acknowledgement types
 * use the shared Components namespace.
 */
using System.Xml.Serialization;

// FINA B2B (pki) message contracts in svcutil XmlSerializer form, reduced to the members FinaMessageHandler uses.
// Enums (AckStatusType, ItemChoiceType, ItemChoiceType1, *EnvelopeSpecificationIdentifier, *EnvelopeXMLStandard)
// live in Reference.cs.
namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.SendB2BWebService
{
    /// <summary>
    /// Components holds the same URI as the synchronous FinaNamespaces class. HeaderSupplierType
    /// and MessageAckType here therefore map to the same XML types as their counterparts in the
    /// other contract namespace, while remaining distinct CLR types.
    /// </summary>
    internal static class FinaNamespaces
    {
        public const string Components = "http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1";
        public const string Echo = "http://fina.hr/eracun/b2b/pki/Echo/v0.1";
        public const string SendOutgoing = "http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoice/v0.1";
        public const string SendOutgoingReporting = "http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoiceReporting/v0.1";
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class HeaderSupplierType
    {
        public string MessageID { get; set; }
        public string SupplierID { get; set; }
        public string MessageType { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class MessageAckType
    {
        /// <summary>
        /// A non-nullable enum, so a reply that lacks AckStatus reads as the enum's default value.
        /// </summary>
        public AckStatusType AckStatus { get; set; }
        public string AckStatusCode { get; set; }
        public string AckStatusText { get; set; }
    }

    #region Echo

    /// <summary>
    /// Sends a supplier header and a text to echo, which checks the round trip to the service.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.Echo)]
    [XmlRoot(Namespace = FinaNamespaces.Echo, IsNullable = false)]
    public class EchoMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public EchoMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.Echo)]
    public class EchoMsgData
    {
        public EchoMsgDataEchoData EchoData { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.Echo)]
    public class EchoMsgDataEchoData
    {
        public string Echo { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.Echo)]
    [XmlRoot(Namespace = FinaNamespaces.Echo, IsNullable = false)]
    public class EchoAckMsg
    {
        /// <summary>
        /// The echo reply has no error element or choice, so its outcome is reported only through
        /// MessageAck.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }
    }

    #endregion

    #region SendB2BOutgoingInvoice

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    [XmlRoot(Namespace = FinaNamespaces.SendOutgoing, IsNullable = false)]
    public class SendB2BOutgoingInvoiceMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public SendB2BOutgoingInvoiceMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceMsgData
    {
        public SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelope B2BOutgoingInvoiceEnvelope { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelope
    {
        /// <summary>
        /// Both enums are non-nullable and are always written, taking their default values if not
        /// set.
        /// </summary>
        public SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard XMLStandard { get; set; }
        public SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier SpecificationIdentifier { get; set; }
        public string SupplierInvoiceID { get; set; }
        public string BuyerID { get; set; }
        /// <summary>
        /// Optional in practice: a null string is omitted from the XML rather than sent empty.
        /// </summary>
        public string AdditionalBuyerID { get; set; }

        /// <summary>
        /// Both names carry base64 bytes of the same CLR type, so ItemElementName alone decides
        /// whether CreditNoteEnvelope or InvoiceEnvelope is written, and on read it reports which
        /// one arrived.
        /// </summary>
        [XmlElement("CreditNoteEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlElement("InvoiceEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public byte[] Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    [XmlRoot(Namespace = FinaNamespaces.SendOutgoing, IsNullable = false)]
    public class SendB2BOutgoingInvoiceAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }
        /// <summary>
        /// Stays null when the reply carries only MessageAck without the envelope element.
        /// </summary>
        public SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelope B2BOutgoingInvoiceEnvelope { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelope
    {
        public SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessing B2BOutgoingInvoiceProcessing { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessing
    {
        /// <summary>
        /// On read, the element name picks the type: a Correct entry carries the assigned
        /// InvoiceID, and an Incorrect entry carries ErrorCode and ErrorMessage. Callers branch on
        /// the runtime type.
        /// </summary>
        [XmlElement("CorrectB2BOutgoingInvoice", typeof(SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingCorrectB2BOutgoingInvoice))]
        [XmlElement("IncorrectB2BOutgoingInvoice", typeof(SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingIncorrectB2BOutgoingInvoice))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingCorrectB2BOutgoingInvoice
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoing)]
    public class SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingIncorrectB2BOutgoingInvoice
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    #endregion

    #region SendB2BOutgoingInvoiceReporting

    /// <summary>
    /// Reporting variant of the send request, with the same envelope fields but its own namespace.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoingReporting)]
    [XmlRoot(Namespace = FinaNamespaces.SendOutgoingReporting, IsNullable = false)]
    public class SendB2BOutgoingInvoiceReportingMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public SendB2BOutgoingInvoiceReportingMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoingReporting)]
    public class SendB2BOutgoingInvoiceReportingMsgData
    {
        public SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelope B2BOutgoingInvoiceEnvelope { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoingReporting)]
    public class SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelope
    {
        public SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard XMLStandard { get; set; }
        public SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier SpecificationIdentifier { get; set; }
        public string SupplierInvoiceID { get; set; }
        public string BuyerID { get; set; }
        public string AdditionalBuyerID { get; set; }

        [XmlElement("CreditNoteEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlElement("InvoiceEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public byte[] Item { get; set; }

        /// <summary>
        /// Uses ItemChoiceType1 rather than the ItemChoiceType of the plain send envelope, so the
        /// two selectors cannot be swapped between the classes.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType1 ItemElementName { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.SendOutgoingReporting)]
    [XmlRoot(Namespace = FinaNamespaces.SendOutgoingReporting, IsNullable = false)]
    public class SendB2BOutgoingInvoiceReportingAckMsg
    {
        /// <summary>
        /// The reporting reply carries no processing result, so success or failure is read only
        /// from MessageAck.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }
    }

    #endregion
}
