/*
 * Defines the XmlSerializer contract classes for the synchronous FINA B2B operations: listing,
 * fetching and fiscal-status queries for incoming and outgoing invoices, and invoice status
 * changes. Each operation has a request class ending in Msg and a reply class ending in AckMsg.
 * Both are rooted in the operation's own XML namespace, while the header, acknowledgement, error,
 * filter and status parts go into the shared Components namespace through explicit XmlElement
 * namespaces. A caller builds a Msg graph and serializes it, deserializes the reply into the
 * matching AckMsg, and tells a result from an Error by the runtime type of the object-typed Item
 * choices.
 */
using System;
using System.Xml.Serialization;

// FINA B2B (sync/erp) message contracts in svcutil XmlSerializer form, reduced to the members FinaMessageHandler uses.
// Enums (AckStatusType, InvoiceStatusType*, OutgoingInvoiceStatusTypeStatusCode, ItemChoiceType, ItemChoiceType1) live in
// InvoiceWebServiceComponents_2025_v0_9.cs and Reference.cs.
namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService
{
    /// <summary>
    /// Attribute arguments must be compile-time constants, hence const strings. Each operation's
    /// root class and its nested anonymous types share one URI, and Components is the URI of the
    /// shared types.
    /// </summary>
    internal static class FinaNamespaces
    {
        public const string Components = "http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1";
        public const string GetIncomingList = "http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoiceList/v0.1";
        public const string GetOutgoingList = "http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoiceList/v0.1";
        public const string GetIncoming = "http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoice/v0.1";
        public const string GetOutgoing = "http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoice/v0.1";
        public const string GetOutgoingFiskStatus = "http://fina.hr/eracun/b2b/sync/GetB2BOutgoingInvoiceFiskStatus/v0.1";
        public const string GetIncomingFiskStatus = "http://fina.hr/eracun/b2b/sync/GetB2BIncomingInvoiceFiskStatus/v0.1";
        public const string ChangeIncomingStatus = "http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus/v0.1";
        public const string ChangeOutgoingStatus = "http://fina.hr/eracun/b2b/ChangeB2BOutgoingInvoiceStatus/v0.1";
    }

    #region Shared components

    /// <summary>
    /// Header for the buyer-side requests: incoming list, incoming invoice, incoming status change
    /// and incoming fiscal status. A null property is omitted from the XML rather than written as
    /// an empty element.
    /// </summary>
    [XmlType(Namespace = FinaNamespaces.Components)]
    public class HeaderBuyerType
    {
        public string MessageID { get; set; }
        public string BuyerID { get; set; }
        public string MessageType { get; set; }
    }

    /// <summary>
    /// Supplier-side counterpart, carried by the outgoing list, outgoing invoice, outgoing status
    /// change and outgoing fiscal status requests.
    /// </summary>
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
        /// A non-nullable enum, so a reply that lacks the element deserializes to the enum's
        /// default value instead of signalling absence.
        /// </summary>
        public AckStatusType AckStatus { get; set; }
        public string AckStatusCode { get; set; }
        public string AckStatusText { get; set; }
    }

    /// <summary>
    /// Reaches callers either as the Error branch of an ack's Item choice or as the separate Error
    /// property of the status-change acks.
    /// </summary>
    [XmlType(Namespace = FinaNamespaces.Components)]
    public class ErrorType
    {
        public string ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string ErrorMessage { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class DateRangeType
    {
        /// <summary>
        /// Without a DataType these serialize as xs:dateTime with the time of day, and the
        /// DateTime.Kind decides whether an offset or Z is appended.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class TextSearchType
    {
        public string SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class FilterType
    {
        /// <summary>
        /// Items may mix the three element kinds in any order and number. Each entry's runtime type
        /// picks its element name, and an entry of any other type makes serialization throw. On
        /// read, the element names map back to these three types.
        /// </summary>
        [XmlElement("DateRange", typeof(DateRangeType))]
        [XmlElement("InvoiceStatus", typeof(InvoiceStatusType))]
        [XmlElement("TextSearch", typeof(TextSearchType))]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class InvoiceStatusType
    {
        /// <summary>
        /// StatusCode is always written, even when left at its default. CodeReason is written only
        /// when CodeReasonSpecified is true, and the serializer sets that flag on read when the
        /// element was present.
        /// </summary>
        public InvoiceStatusTypeStatusCode StatusCode { get; set; }
        public InvoiceStatusTypeCodeReason CodeReason { get; set; }
        [XmlIgnore]
        public bool CodeReasonSpecified { get; set; }
        public string Note { get; set; }
    }

    [XmlType(Namespace = FinaNamespaces.Components)]
    public class OutgoingInvoiceStatusType
    {
        public OutgoingInvoiceStatusTypeStatusCode StatusCode { get; set; }
        /// <summary>
        /// DataType "date" writes only the calendar date and drops the time of day; PayedAmount and
        /// StatusCode are non-nullable, so they are always written and are zero or default when not
        /// set.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime PayedDate { get; set; }
        public decimal PayedAmount { get; set; }
        public string PaymentMeansCode { get; set; }
    }

    #endregion

    #region GetB2BIncomingInvoiceList

    /// <summary>
    /// Buyer-side request for the incoming invoice list; with no ElementName given, the root
    /// element is named after the class and lives in the GetIncomingList namespace.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncomingList, IsNullable = false)]
    public class GetB2BIncomingInvoiceListMsg
    {
        /// <summary>
        /// Only the header element is placed in Components; Data stays in the operation namespace
        /// of its declaring type.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderBuyerType HeaderBuyer { get; set; }
        public GetB2BIncomingInvoiceListMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    public class GetB2BIncomingInvoiceListMsgData
    {
        public GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceList B2BIncomingInvoiceList { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    public class GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceList
    {
        /// <summary>
        /// Exactly one selector is sent, either a Filter or an InvoiceIDRange, chosen by the
        /// runtime type of Item; a null Item omits the selector entirely.
        /// </summary>
        [XmlElement("Filter", typeof(FilterType))]
        [XmlElement("InvoiceIDRange", typeof(GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceListInvoiceIDRange))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    public class GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceListInvoiceIDRange
    {
        /// <summary>
        /// Both bounds are plain strings, and this class neither parses nor orders them.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncomingList, IsNullable = false)]
    public class GetB2BIncomingInvoiceListAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        /// <summary>
        /// Item holds either the invoice list or an ErrorType from the Components namespace, and
        /// callers branch on its type; MessageAck is read alongside either branch.
        /// </summary>
        [XmlElement("B2BIncomingInvoiceList", typeof(GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceList))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    public class GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceList
    {
        /// <summary>
        /// No wrapping element: each B2BIncomingInvoice element sits directly under the list
        /// element, one array entry per element.
        /// </summary>
        [XmlElement("B2BIncomingInvoice")]
        public GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceListB2BIncomingInvoice[] B2BIncomingInvoice { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingList)]
    public class GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceListB2BIncomingInvoice
    {
        public string InvoiceID { get; set; }
        public string SupplierID { get; set; }
        public string SupplierInvoiceID { get; set; }
        public string SupplierRegistrationName { get; set; }
        /// <summary>
        /// Read as xs:date, so the time of day is midnight and the Kind is not tied to a time zone.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime InvoiceIssueDate { get; set; }
        public string DocumentCurrencyCode { get; set; }
        public decimal InvoicePayableAmount { get; set; }
        /// <summary>
        /// The status element comes from Components, the same InvoiceStatusType used when changing
        /// an incoming status.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public InvoiceStatusType InvoiceStatus { get; set; }
    }

    #endregion

    #region GetB2BOutgoingInvoiceList

    /// <summary>
    /// Supplier-side request for the outgoing invoice list, with the same Filter or InvoiceIDRange
    /// choice as the incoming list but in the GetOutgoingList namespace.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoingList, IsNullable = false)]
    public class GetB2BOutgoingInvoiceListMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public GetB2BOutgoingInvoiceListMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    public class GetB2BOutgoingInvoiceListMsgData
    {
        public GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceList B2BOutgoingInvoiceList { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    public class GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceList
    {
        [XmlElement("Filter", typeof(FilterType))]
        [XmlElement("InvoiceIDRange", typeof(GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceListInvoiceIDRange))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    public class GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceListInvoiceIDRange
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoingList, IsNullable = false)]
    public class GetB2BOutgoingInvoiceListAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        /// <summary>
        /// Same list-or-Error choice as the incoming list reply; the two differ only in namespace
        /// and in the fields of each entry.
        /// </summary>
        [XmlElement("B2BOutgoingInvoiceList", typeof(GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceList))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    public class GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceList
    {
        [XmlElement("B2BOutgoingInvoice")]
        public GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceListB2BOutgoingInvoice[] B2BOutgoingInvoice { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingList)]
    public class GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceListB2BOutgoingInvoice
    {
        public string InvoiceID { get; set; }
        public string BuyerID { get; set; }
        /// <summary>
        /// Omitted from the XML when null, as with any null string element here.
        /// </summary>
        public string AdditionalBuyerID { get; set; }
        public string SupplierInvoiceID { get; set; }
        public string BuyerRegistrationName { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime InvoiceIssueDate { get; set; }
        public string DocumentCurrencyCode { get; set; }
        public decimal InvoicePayableAmount { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public InvoiceStatusType InvoiceStatus { get; set; }
    }

    #endregion

    #region GetB2BIncomingInvoice

    /// <summary>
    /// Fetches one incoming invoice, identified only by its InvoiceID.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncoming, IsNullable = false)]
    public class GetB2BIncomingInvoiceMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderBuyerType HeaderBuyer { get; set; }
        public GetB2BIncomingInvoiceMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    public class GetB2BIncomingInvoiceMsgData
    {
        public GetB2BIncomingInvoiceMsgDataB2BIncomingInvoice B2BIncomingInvoice { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    public class GetB2BIncomingInvoiceMsgDataB2BIncomingInvoice
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncoming, IsNullable = false)]
    public class GetB2BIncomingInvoiceAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        /// <summary>
        /// The invoice branch carries its status and the envelope bytes; the Error branch replaces
        /// it completely.
        /// </summary>
        [XmlElement("B2BIncomingInvoice", typeof(GetB2BIncomingInvoiceAckMsgB2BIncomingInvoice))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    public class GetB2BIncomingInvoiceAckMsgB2BIncomingInvoice
    {
        public string InvoiceID { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public InvoiceStatusType InvoiceStatus { get; set; }
        public GetB2BIncomingInvoiceAckMsgB2BIncomingInvoiceIncomingInvoiceEnvelope IncomingInvoiceEnvelope { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncoming)]
    public class GetB2BIncomingInvoiceAckMsgB2BIncomingInvoiceIncomingInvoiceEnvelope
    {
        /// <summary>
        /// Both envelope elements carry base64 bytes of the same CLR type, so the runtime type
        /// cannot choose the element name. ItemElementName does that instead: on read it reports
        /// which element arrived, and on write it decides which name is emitted.
        /// </summary>
        [XmlElement("CreditNoteEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlElement("InvoiceEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public byte[] Item { get; set; }

        /// <summary>
        /// XmlIgnore keeps the selector out of the XML; it only steers the choice on Item.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    #endregion

    #region GetB2BOutgoingInvoice

    /// <summary>
    /// Outgoing counterpart of the single-invoice fetch, under the supplier header.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoing, IsNullable = false)]
    public class GetB2BOutgoingInvoiceMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public GetB2BOutgoingInvoiceMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    public class GetB2BOutgoingInvoiceMsgData
    {
        public GetB2BOutgoingInvoiceMsgDataB2BOutgoingInvoice B2BOutgoingInvoice { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    public class GetB2BOutgoingInvoiceMsgDataB2BOutgoingInvoice
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoing, IsNullable = false)]
    public class GetB2BOutgoingInvoiceAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        [XmlElement("B2BOutgoingInvoice", typeof(GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoice))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    public class GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoice
    {
        public string InvoiceID { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public InvoiceStatusType InvoiceStatus { get; set; }
        public GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceOutgoingInvoiceEnvelope OutgoingInvoiceEnvelope { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoing)]
    public class GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceOutgoingInvoiceEnvelope
    {
        /// <summary>
        /// Same envelope choice as the incoming invoice, but selected through the separate
        /// ItemChoiceType1 enum, so the two selectors are not interchangeable.
        /// </summary>
        [XmlElement("CreditNoteEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlElement("InvoiceEnvelope", typeof(byte[]), DataType = "base64Binary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public byte[] Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType1 ItemElementName { get; set; }
    }

    #endregion

    #region ChangeB2BIncomingInvoiceStatus

    /// <summary>
    /// Buyer-side request that sets a new status on one incoming invoice.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeIncomingStatus)]
    [XmlRoot(Namespace = FinaNamespaces.ChangeIncomingStatus, IsNullable = false)]
    public class ChangeB2BIncomingInvoiceStatusMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderBuyerType HeaderBuyer { get; set; }
        public ChangeB2BIncomingInvoiceStatusMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeIncomingStatus)]
    public class ChangeB2BIncomingInvoiceStatusMsgData
    {
        public ChangeB2BIncomingInvoiceStatusMsgDataB2BIncomingInvoiceStatus B2BIncomingInvoiceStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeIncomingStatus)]
    public class ChangeB2BIncomingInvoiceStatusMsgDataB2BIncomingInvoiceStatus
    {
        /// <summary>
        /// Names the invoice whose status the InvoiceStatus below replaces; if CodeReasonSpecified
        /// is false, no reason code is sent.
        /// </summary>
        public string InvoiceID { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public InvoiceStatusType InvoiceStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeIncomingStatus)]
    [XmlRoot(Namespace = FinaNamespaces.ChangeIncomingStatus, IsNullable = false)]
    public class ChangeB2BIncomingInvoiceStatusAckMsg
    {
        /// <summary>
        /// Unlike the other acks, the error is a separate optional property rather than a choice,
        /// so a reply can deserialize with only MessageAck set and Error null.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public ErrorType Error { get; set; }
    }

    #endregion

    #region ChangeB2BOutgoingInvoiceStatus

    /// <summary>
    /// Supplier-side request that records payment data on one outgoing invoice.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeOutgoingStatus)]
    [XmlRoot(Namespace = FinaNamespaces.ChangeOutgoingStatus, IsNullable = false)]
    public class ChangeB2BOutgoingInvoiceStatusMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public ChangeB2BOutgoingInvoiceStatusMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeOutgoingStatus)]
    public class ChangeB2BOutgoingInvoiceStatusMsgData
    {
        public ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatus B2BOutgoingInvoiceStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeOutgoingStatus)]
    public class ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatus
    {
        /// <summary>
        /// FinaInvoice is the only mapped type, so Item must be null or a
        /// ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatusFinaInvoice instance; any
        /// other type makes serialization throw.
        /// </summary>
        [XmlElement("FinaInvoice", typeof(ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatusFinaInvoice))]
        public object Item { get; set; }
        /// <summary>
        /// All four status fields are written every time, including PayedDate and PayedAmount,
        /// because none of them has a Specified flag.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public OutgoingInvoiceStatusType OutgoingInvoiceStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeOutgoingStatus)]
    public class ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatusFinaInvoice
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.ChangeOutgoingStatus)]
    [XmlRoot(Namespace = FinaNamespaces.ChangeOutgoingStatus, IsNullable = false)]
    public class ChangeB2BOutgoingInvoiceStatusAckMsg
    {
        /// <summary>
        /// Same MessageAck plus optional Error shape as the incoming status-change ack.
        /// </summary>
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public ErrorType Error { get; set; }
    }

    #endregion

    #region GetB2BOutgoingInvoiceFiskStatus

    /// <summary>
    /// Asks for the fiscal status of one outgoing invoice by InvoiceID.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoingFiskStatus, IsNullable = false)]
    public class GetB2BOutgoingInvoiceFiskStatusMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderSupplierType HeaderSupplier { get; set; }
        public GetB2BOutgoingInvoiceFiskStatusMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    public class GetB2BOutgoingInvoiceFiskStatusMsgData
    {
        public GetB2BOutgoingInvoiceFiskStatusMsgDataB2BOutgoingInvoiceFiskStatus B2BOutgoingInvoiceFiskStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    public class GetB2BOutgoingInvoiceFiskStatusMsgDataB2BOutgoingInvoiceFiskStatus
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    [XmlRoot(Namespace = FinaNamespaces.GetOutgoingFiskStatus, IsNullable = false)]
    public class GetB2BOutgoingInvoiceFiskStatusAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        /// <summary>
        /// Either the status result or an ErrorType from Components, told apart by the runtime type
        /// of Item.
        /// </summary>
        [XmlElement("B2BOutgoingInvoiceFiskStatus", typeof(GetB2BOutgoingInvoiceFiskStatusAckMsgB2BOutgoingInvoiceFiskStatus))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    public class GetB2BOutgoingInvoiceFiskStatusAckMsgB2BOutgoingInvoiceFiskStatus
    {
        public string InvoiceID { get; set; }
        /// <summary>
        /// An invoice carries two independent statuses, for fiscalization and for payment
        /// reporting, each a flag with a timestamp.
        /// </summary>
        public GetB2BOutgoingInvoiceFiskStatusAckMsgStatus FiskStatus { get; set; }
        public GetB2BOutgoingInvoiceFiskStatusAckMsgStatus ReportPaymentStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetOutgoingFiskStatus)]
    public class GetB2BOutgoingInvoiceFiskStatusAckMsgStatus
    {
        /// <summary>
        /// A missing Status reads as false, which cannot be told apart from an explicit false; a
        /// missing timestamp stays at DateTime.MinValue.
        /// </summary>
        public bool Status { get; set; }
        public DateTime StatusTimestamp { get; set; }
    }

    #endregion

    #region GetB2BIncomingInvoiceFiskStatus

    /// <summary>
    /// Buyer-side fiscal status query; apart from namespace and header, it has the same shape as
    /// the outgoing query.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncomingFiskStatus, IsNullable = false)]
    public class GetB2BIncomingInvoiceFiskStatusMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public HeaderBuyerType HeaderBuyer { get; set; }
        public GetB2BIncomingInvoiceFiskStatusMsgData Data { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    public class GetB2BIncomingInvoiceFiskStatusMsgData
    {
        public GetB2BIncomingInvoiceFiskStatusMsgDataB2BIncomingInvoiceFiskStatus B2BIncomingInvoiceFiskStatus { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    public class GetB2BIncomingInvoiceFiskStatusMsgDataB2BIncomingInvoiceFiskStatus
    {
        public string InvoiceID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    [XmlRoot(Namespace = FinaNamespaces.GetIncomingFiskStatus, IsNullable = false)]
    public class GetB2BIncomingInvoiceFiskStatusAckMsg
    {
        [XmlElement(Namespace = FinaNamespaces.Components)]
        public MessageAckType MessageAck { get; set; }

        [XmlElement("B2BIncomingInvoiceFiskStatus", typeof(GetB2BIncomingInvoiceFiskStatusAckMsgB2BIncomingInvoiceFiskStatus))]
        [XmlElement("Error", typeof(ErrorType), Namespace = FinaNamespaces.Components)]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    public class GetB2BIncomingInvoiceFiskStatusAckMsgB2BIncomingInvoiceFiskStatus
    {
        public string InvoiceID { get; set; }
        public GetB2BIncomingInvoiceFiskStatusAckMsgStatus FiskStatus { get; set; }
        /// <summary>
        /// The incoming side reports rejection reporting where the outgoing side reports payment
        /// reporting.
        /// </summary>
        public GetB2BIncomingInvoiceFiskStatusAckMsgStatus ReportRejectionStatus { get; set; }
    }

    /// <summary>
    /// Identical in shape to the outgoing status class but kept as a separate type because it
    /// belongs to the GetIncomingFiskStatus namespace.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = FinaNamespaces.GetIncomingFiskStatus)]
    public class GetB2BIncomingInvoiceFiskStatusAckMsgStatus
    {
        public bool Status { get; set; }
        public DateTime StatusTimestamp { get; set; }
    }

    #endregion
}
