using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

// UBL 2.1 (OASIS, 2013) Invoice / CreditNote for XmlSerializer.
// Only the members the SDK reads are typed (xsd.exe names). Every other child of these aggregates is kept as raw XML in
// [XmlAnyElement] members placed where those elements stand in the UBL 2.1 sequence, so deserialise + serialise keeps the document.
namespace Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl
{
    /// <summary>
    /// Namespace URIs of the UBL 2.1 schemas. The cbc, cac and ext children are matched by these,
    /// and so are the udt base types.
    /// </summary>
    internal static class UblNs
    {
        public const string Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string CreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        public const string Udt = "urn:oasis:names:specification:ubl:schema:xsd:UnqualifiedDataTypes-2";
    }

    /// <summary>
    /// UBL elements kept as raw XML. XmlSerializer picks the [XmlAnyElement] entry by XmlElement.Name (prefix:name), so the
    /// elements are held without prefix; XmlHelper.SerializeUblToXmlString writes them back with the document's prefixes.
    /// </summary>
    public class RawXmlElements : Collection<XmlElement>
    {
        /// <summary>
        /// The prefix is cleared on the element object itself, so an element the caller passes in
        /// is changed too. Null items are stored as they are.
        /// </summary>
        protected override void InsertItem(int index, XmlElement item)
        {
            if (item != null)
                item.Prefix = string.Empty;
            base.InsertItem(index, item);
        }
    }

    [XmlType(Namespace = UblNs.Invoice)]
    [XmlRoot("Invoice", Namespace = UblNs.Invoice, IsNullable = false)]
    public class InvoiceType
    {
        /// <summary>
        /// Filled with the root's namespace declarations when reading, so the same prefixes are
        /// declared again when writing.
        /// </summary>
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }
        /// <summary>
        /// Keeps root attributes that no member maps, such as xsi ones, so they survive a round
        /// trip.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }

        /// <summary>
        /// XmlSerializer writes members in declaration order. Each raw group must therefore sit
        /// exactly where its elements stand in the UBL 2.1 sequence, between the typed members
        /// around it. Moving a member reorders the output document.
        /// </summary>
        [XmlAnyElement("UBLExtensions", Namespace = UblNs.Ext), XmlAnyElement("UBLVersionID", Namespace = UblNs.Cbc), XmlAnyElement("CustomizationID", Namespace = UblNs.Cbc)]
        [XmlAnyElement("ProfileID", Namespace = UblNs.Cbc), XmlAnyElement("ProfileExecutionID", Namespace = UblNs.Cbc)]
        public RawXmlElements UBLExtensionsToProfileExecutionID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public IDType ID { get; set; }

        [XmlAnyElement("CopyIndicator", Namespace = UblNs.Cbc), XmlAnyElement("UUID", Namespace = UblNs.Cbc)]
        public RawXmlElements CopyIndicatorAndUUID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public IssueDateType IssueDate { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)] public IssueTimeType IssueTime { get; set; }

        /// <summary>
        /// Every element between IssueTime and AccountingSupplierParty is kept raw, in document
        /// order. Typing one of them means splitting this group at that point.
        /// </summary>
        [XmlAnyElement("DueDate", Namespace = UblNs.Cbc), XmlAnyElement("InvoiceTypeCode", Namespace = UblNs.Cbc), XmlAnyElement("Note", Namespace = UblNs.Cbc)]
        [XmlAnyElement("TaxPointDate", Namespace = UblNs.Cbc), XmlAnyElement("DocumentCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("TaxCurrencyCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("PricingCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("PaymentCurrencyCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("PaymentAlternativeCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("AccountingCostCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("AccountingCost", Namespace = UblNs.Cbc), XmlAnyElement("LineCountNumeric", Namespace = UblNs.Cbc), XmlAnyElement("BuyerReference", Namespace = UblNs.Cbc)]
        [XmlAnyElement("InvoicePeriod", Namespace = UblNs.Cac), XmlAnyElement("OrderReference", Namespace = UblNs.Cac), XmlAnyElement("BillingReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("DespatchDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("ReceiptDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("StatementDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("OriginatorDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("ContractDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("AdditionalDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("ProjectReference", Namespace = UblNs.Cac), XmlAnyElement("Signature", Namespace = UblNs.Cac)]
        public RawXmlElements DueDateToSignature { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public SupplierPartyType AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = UblNs.Cac)] public CustomerPartyType AccountingCustomerParty { get; set; }

        [XmlAnyElement("PayeeParty", Namespace = UblNs.Cac), XmlAnyElement("BuyerCustomerParty", Namespace = UblNs.Cac), XmlAnyElement("SellerSupplierParty", Namespace = UblNs.Cac)]
        [XmlAnyElement("TaxRepresentativeParty", Namespace = UblNs.Cac), XmlAnyElement("Delivery", Namespace = UblNs.Cac), XmlAnyElement("DeliveryTerms", Namespace = UblNs.Cac)]
        [XmlAnyElement("PaymentMeans", Namespace = UblNs.Cac), XmlAnyElement("PaymentTerms", Namespace = UblNs.Cac), XmlAnyElement("PrepaidPayment", Namespace = UblNs.Cac)]
        [XmlAnyElement("AllowanceCharge", Namespace = UblNs.Cac), XmlAnyElement("TaxExchangeRate", Namespace = UblNs.Cac), XmlAnyElement("PricingExchangeRate", Namespace = UblNs.Cac)]
        [XmlAnyElement("PaymentExchangeRate", Namespace = UblNs.Cac), XmlAnyElement("PaymentAlternativeExchangeRate", Namespace = UblNs.Cac)]
        [XmlAnyElement("TaxTotal", Namespace = UblNs.Cac), XmlAnyElement("WithholdingTaxTotal", Namespace = UblNs.Cac)]
        public RawXmlElements PayeePartyToWithholdingTaxTotal { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public MonetaryTotalType LegalMonetaryTotal { get; set; }

        /// <summary>
        /// Invoice lines are never typed. All line content is kept and written back unchanged.
        /// </summary>
        [XmlAnyElement("InvoiceLine", Namespace = UblNs.Cac)]
        public RawXmlElements InvoiceLine { get; set; }
    }

    [XmlType(Namespace = UblNs.CreditNote)]
    [XmlRoot("CreditNote", Namespace = UblNs.CreditNote, IsNullable = false)]
    public class CreditNoteType
    {
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }

        [XmlAnyElement("UBLExtensions", Namespace = UblNs.Ext), XmlAnyElement("UBLVersionID", Namespace = UblNs.Cbc), XmlAnyElement("CustomizationID", Namespace = UblNs.Cbc)]
        [XmlAnyElement("ProfileID", Namespace = UblNs.Cbc), XmlAnyElement("ProfileExecutionID", Namespace = UblNs.Cbc)]
        public RawXmlElements UBLExtensionsToProfileExecutionID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public IDType ID { get; set; }

        [XmlAnyElement("CopyIndicator", Namespace = UblNs.Cbc), XmlAnyElement("UUID", Namespace = UblNs.Cbc)]
        public RawXmlElements CopyIndicatorAndUUID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public IssueDateType IssueDate { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)] public IssueTimeType IssueTime { get; set; }

        /// <summary>
        /// The CreditNote sequence differs from Invoice. It has no DueDate and adds
        /// DiscrepancyResponse, and the document references come in another order. So these groups
        /// cannot be shared with InvoiceType.
        /// </summary>
        [XmlAnyElement("TaxPointDate", Namespace = UblNs.Cbc), XmlAnyElement("CreditNoteTypeCode", Namespace = UblNs.Cbc), XmlAnyElement("Note", Namespace = UblNs.Cbc)]
        [XmlAnyElement("DocumentCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("TaxCurrencyCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("PricingCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("PaymentCurrencyCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("PaymentAlternativeCurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("AccountingCostCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("AccountingCost", Namespace = UblNs.Cbc), XmlAnyElement("LineCountNumeric", Namespace = UblNs.Cbc), XmlAnyElement("BuyerReference", Namespace = UblNs.Cbc)]
        [XmlAnyElement("InvoicePeriod", Namespace = UblNs.Cac), XmlAnyElement("DiscrepancyResponse", Namespace = UblNs.Cac), XmlAnyElement("OrderReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("BillingReference", Namespace = UblNs.Cac), XmlAnyElement("DespatchDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("ReceiptDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("ContractDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("AdditionalDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("StatementDocumentReference", Namespace = UblNs.Cac)]
        [XmlAnyElement("OriginatorDocumentReference", Namespace = UblNs.Cac), XmlAnyElement("Signature", Namespace = UblNs.Cac)]
        public RawXmlElements TaxPointDateToSignature { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public SupplierPartyType AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = UblNs.Cac)] public CustomerPartyType AccountingCustomerParty { get; set; }

        /// <summary>
        /// Unlike Invoice, there is no PrepaidPayment or WithholdingTaxTotal here, and
        /// AllowanceCharge comes after the exchange rates.
        /// </summary>
        [XmlAnyElement("PayeeParty", Namespace = UblNs.Cac), XmlAnyElement("BuyerCustomerParty", Namespace = UblNs.Cac), XmlAnyElement("SellerSupplierParty", Namespace = UblNs.Cac)]
        [XmlAnyElement("TaxRepresentativeParty", Namespace = UblNs.Cac), XmlAnyElement("Delivery", Namespace = UblNs.Cac), XmlAnyElement("DeliveryTerms", Namespace = UblNs.Cac)]
        [XmlAnyElement("PaymentMeans", Namespace = UblNs.Cac), XmlAnyElement("PaymentTerms", Namespace = UblNs.Cac), XmlAnyElement("TaxExchangeRate", Namespace = UblNs.Cac)]
        [XmlAnyElement("PricingExchangeRate", Namespace = UblNs.Cac), XmlAnyElement("PaymentExchangeRate", Namespace = UblNs.Cac)]
        [XmlAnyElement("PaymentAlternativeExchangeRate", Namespace = UblNs.Cac), XmlAnyElement("AllowanceCharge", Namespace = UblNs.Cac), XmlAnyElement("TaxTotal", Namespace = UblNs.Cac)]
        public RawXmlElements PayeePartyToTaxTotal { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public MonetaryTotalType LegalMonetaryTotal { get; set; }

        [XmlAnyElement("CreditNoteLine", Namespace = UblNs.Cac)]
        public RawXmlElements CreditNoteLine { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class SupplierPartyType
    {
        [XmlAnyElement("CustomerAssignedAccountID", Namespace = UblNs.Cbc), XmlAnyElement("AdditionalAccountID", Namespace = UblNs.Cbc), XmlAnyElement("DataSendingCapability", Namespace = UblNs.Cbc)]
        public RawXmlElements CustomerAssignedAccountIDToDataSendingCapability { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public PartyType Party { get; set; }

        [XmlAnyElement("DespatchContact", Namespace = UblNs.Cac), XmlAnyElement("AccountingContact", Namespace = UblNs.Cac), XmlAnyElement("SellerContact", Namespace = UblNs.Cac)]
        public RawXmlElements DespatchContactToSellerContact { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class CustomerPartyType
    {
        [XmlAnyElement("CustomerAssignedAccountID", Namespace = UblNs.Cbc), XmlAnyElement("SupplierAssignedAccountID", Namespace = UblNs.Cbc), XmlAnyElement("AdditionalAccountID", Namespace = UblNs.Cbc)]
        public RawXmlElements CustomerAssignedAccountIDToAdditionalAccountID { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public PartyType Party { get; set; }

        [XmlAnyElement("DeliveryContact", Namespace = UblNs.Cac), XmlAnyElement("AccountingContact", Namespace = UblNs.Cac), XmlAnyElement("BuyerContact", Namespace = UblNs.Cac)]
        public RawXmlElements DeliveryContactToBuyerContact { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class PartyType
    {
        [XmlAnyElement("MarkCareIndicator", Namespace = UblNs.Cbc), XmlAnyElement("MarkAttentionIndicator", Namespace = UblNs.Cbc)]
        [XmlAnyElement("WebsiteURI", Namespace = UblNs.Cbc), XmlAnyElement("LogoReferenceID", Namespace = UblNs.Cbc)]
        public RawXmlElements MarkCareIndicatorToLogoReferenceID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public EndpointIDType EndpointID { get; set; }

        [XmlAnyElement("IndustryClassificationCode", Namespace = UblNs.Cbc), XmlAnyElement("PartyIdentification", Namespace = UblNs.Cac)]
        public RawXmlElements IndustryClassificationCodeAndPartyIdentification { get; set; }

        /// <summary>
        /// These are arrays because the elements may repeat. When none is present the array stays
        /// null, not empty.
        /// </summary>
        [XmlElement("PartyName", Namespace = UblNs.Cac)] public PartyNameType[] PartyName { get; set; }

        [XmlAnyElement("Language", Namespace = UblNs.Cac), XmlAnyElement("PostalAddress", Namespace = UblNs.Cac), XmlAnyElement("PhysicalLocation", Namespace = UblNs.Cac)]
        public RawXmlElements LanguageToPhysicalLocation { get; set; }

        /// <summary>
        /// PartyTaxScheme directly precedes PartyLegalEntity in the sequence, so no raw group is
        /// needed between them.
        /// </summary>
        [XmlElement("PartyTaxScheme", Namespace = UblNs.Cac)] public PartyTaxSchemeType[] PartyTaxScheme { get; set; }
        [XmlElement("PartyLegalEntity", Namespace = UblNs.Cac)] public PartyLegalEntityType[] PartyLegalEntity { get; set; }

        [XmlAnyElement("Contact", Namespace = UblNs.Cac), XmlAnyElement("Person", Namespace = UblNs.Cac), XmlAnyElement("AgentParty", Namespace = UblNs.Cac)]
        [XmlAnyElement("ServiceProviderParty", Namespace = UblNs.Cac), XmlAnyElement("PowerOfAttorney", Namespace = UblNs.Cac), XmlAnyElement("FinancialAccount", Namespace = UblNs.Cac)]
        public RawXmlElements ContactToFinancialAccount { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class PartyNameType
    {
        [XmlElement(Namespace = UblNs.Cbc)] public NameType1 Name { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class PartyLegalEntityType
    {
        [XmlElement(Namespace = UblNs.Cbc)] public RegistrationNameType RegistrationName { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public CompanyIDType CompanyID { get; set; }

        [XmlAnyElement("RegistrationDate", Namespace = UblNs.Cbc), XmlAnyElement("RegistrationExpirationDate", Namespace = UblNs.Cbc)]
        [XmlAnyElement("CompanyLegalFormCode", Namespace = UblNs.Cbc), XmlAnyElement("CompanyLegalForm", Namespace = UblNs.Cbc)]
        [XmlAnyElement("SoleProprietorshipIndicator", Namespace = UblNs.Cbc), XmlAnyElement("CompanyLiquidationStatusCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("CorporateStockAmount", Namespace = UblNs.Cbc), XmlAnyElement("FullyPaidSharesIndicator", Namespace = UblNs.Cbc)]
        [XmlAnyElement("RegistrationAddress", Namespace = UblNs.Cac), XmlAnyElement("CorporateRegistrationScheme", Namespace = UblNs.Cac)]
        [XmlAnyElement("HeadOfficeParty", Namespace = UblNs.Cac), XmlAnyElement("ShareholderParty", Namespace = UblNs.Cac)]
        public RawXmlElements RegistrationDateToShareholderParty { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class PartyTaxSchemeType
    {
        [XmlElement(Namespace = UblNs.Cbc)] public RegistrationNameType RegistrationName { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)] public CompanyIDType CompanyID { get; set; }

        [XmlAnyElement("TaxLevelCode", Namespace = UblNs.Cbc), XmlAnyElement("ExemptionReasonCode", Namespace = UblNs.Cbc)]
        [XmlAnyElement("ExemptionReason", Namespace = UblNs.Cbc), XmlAnyElement("RegistrationAddress", Namespace = UblNs.Cac)]
        public RawXmlElements TaxLevelCodeToRegistrationAddress { get; set; }

        [XmlElement(Namespace = UblNs.Cac)] public TaxSchemeType TaxScheme { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class TaxSchemeType
    {
        [XmlElement(Namespace = UblNs.Cbc)] public IDType ID { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public NameType1 Name { get; set; }

        [XmlAnyElement("TaxTypeCode", Namespace = UblNs.Cbc), XmlAnyElement("CurrencyCode", Namespace = UblNs.Cbc), XmlAnyElement("JurisdictionRegionAddress", Namespace = UblNs.Cac)]
        public RawXmlElements TaxTypeCodeToJurisdictionRegionAddress { get; set; }
    }

    [XmlType(Namespace = UblNs.Cac)]
    public class MonetaryTotalType
    {
        [XmlAnyElement("LineExtensionAmount", Namespace = UblNs.Cbc), XmlAnyElement("TaxExclusiveAmount", Namespace = UblNs.Cbc), XmlAnyElement("TaxInclusiveAmount", Namespace = UblNs.Cbc)]
        [XmlAnyElement("AllowanceTotalAmount", Namespace = UblNs.Cbc), XmlAnyElement("ChargeTotalAmount", Namespace = UblNs.Cbc), XmlAnyElement("PrepaidAmount", Namespace = UblNs.Cbc)]
        [XmlAnyElement("PayableRoundingAmount", Namespace = UblNs.Cbc)]
        public RawXmlElements LineExtensionAmountToPayableRoundingAmount { get; set; }

        [XmlElement(Namespace = UblNs.Cbc)] public PayableAmountType PayableAmount { get; set; }

        [XmlAnyElement("PayableAlternativeAmount", Namespace = UblNs.Cbc)]
        public RawXmlElements PayableAlternativeAmount { get; set; }
    }

    // ccts/udt bases: the attributes the code reads are named, all others are kept in AnyAttr
    [XmlType(Namespace = UblNs.Udt)]
    public class IdentifierType
    {
        [XmlAttribute] public string schemeID { get; set; }
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }
        [XmlText] public string Value { get; set; }
    }

    [XmlType(Namespace = UblNs.Udt)]
    public class NameType
    {
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }
        [XmlText] public string Value { get; set; }
    }

    // Date, time and amount keep the document's text as it was ("100.00", "12:30:00"); Value is read from it
    [XmlType(Namespace = UblNs.Udt)]
    public class DateType
    {
        /// <summary>
        /// The text is kept exactly as read, so writing back without touching Value reproduces it,
        /// including any zone.
        /// </summary>
        [XmlText] public string RawValue { get; set; }
        [XmlIgnore] public DateTime Value
        {
            // Accepts yyyy-MM-dd with no zone, Z or ±hh:mm, and returns the date with the offset
            // dropped. It throws if RawValue is null or in another format. Setting Value writes
            // yyyy-MM-dd only, so a zone read in is lost.
            get => DateTimeOffset.ParseExact(RawValue.Trim(), "yyyy-MM-ddK", CultureInfo.InvariantCulture).DateTime;
            set => RawValue = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    [XmlType(Namespace = UblNs.Udt)]
    public class TimeType
    {
        [XmlText] public string RawValue { get; set; }
        [XmlIgnore] public DateTime Value
        {
            // Accepts HH:mm:ss with up to seven optional fraction digits and an optional zone. The
            // result carries only the time of day on DateTime.MinValue's date, with the offset
            // ignored. For example, "12:30:00" gives 450 000 000 000 ticks. The setter drops
            // fractions.
            get => new DateTime(DateTimeOffset.ParseExact(RawValue.Trim(), "HH:mm:ss.FFFFFFFK", CultureInfo.InvariantCulture).TimeOfDay.Ticks);
            set => RawValue = value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    [XmlType(Namespace = UblNs.Udt)]
    public class AmountType
    {
        [XmlAttribute] public string currencyID { get; set; }
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }
        [XmlText] public string RawValue { get; set; }
        [XmlIgnore] public decimal Value
        {
            // Reads an xsd:decimal in invariant form, and throws when RawValue is null or not one.
            // The decimal keeps its scale, so "100.00" reads as 100.00m and writes back as
            // "100.00", while 100m writes as "100".
            get => XmlConvert.ToDecimal(RawValue);
            set => RawValue = XmlConvert.ToString(value);
        }
    }

    /// <summary>
    /// The cbc types only change the XML type namespace. Their content and attributes come from the
    /// udt bases.
    /// </summary>
    [XmlType(Namespace = UblNs.Cbc)] public class IDType : IdentifierType { }
    [XmlType(Namespace = UblNs.Cbc)] public class EndpointIDType : IdentifierType { }
    [XmlType(Namespace = UblNs.Cbc)] public class CompanyIDType : IdentifierType { }
    /// <summary>
    /// The C# name differs from its base NameType, but the XML type name stays NameType, in the cbc
    /// namespace.
    /// </summary>
    [XmlType("NameType", Namespace = UblNs.Cbc)] public class NameType1 : NameType { }
    [XmlType(Namespace = UblNs.Cbc)] public class RegistrationNameType : NameType { }
    [XmlType(Namespace = UblNs.Cbc)] public class IssueDateType : DateType { }
    [XmlType(Namespace = UblNs.Cbc)] public class IssueTimeType : TimeType { }
    [XmlType(Namespace = UblNs.Cbc)] public class PayableAmountType : AmountType { }
}
