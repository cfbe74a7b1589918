using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
    /// <summary>
    /// One row of an outgoing document list, carrying buyer identifiers plus SupplierId and
    /// SupplierGln. Decimal and enum fields always hold a value, so the paired Is...Specified flag
    /// decides whether that value counts. A PartialAmount of 0 with IsPartialAmountSpecified false
    /// means no partial amount was given. The same holds for PayableAmount, DocumentStatus and
    /// DocumentReasonCode with their flags. DocumentDate and DocumentIssueDate are plain strings,
    /// stored without parsing or format checks.
    /// </summary>
    public class OutboxDocumentListItem
    {
        /// <summary>
        /// Document identifier
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// The document type
        /// </summary>
        public DocumentTypeEnum DocumentType { get; set; }

        /// <summary>
        /// Buyer identifier
        /// </summary>
        public string BuyerId { get; set; }

        /// <summary>
        /// Buyer additional identifier
        /// </summary>
        public string BuyerAdditionalId { get; set; }

        /// <summary>
        /// Buyer registration name
        /// </summary>
        public string BuyerRegistrationName { get; set; }

        /// <summary>
        /// Supplier document id
        /// </summary>
        public string SupplierDocumentId { get; set; }

        /// <summary>
        /// Document status specified
        /// </summary>
        public bool IsDocumentStatusSpecified { get; set; }

        /// <summary>
        /// Document status
        /// </summary>
        public DocumentStatusEnum DocumentStatus { get; set; }

        /// <summary>
        /// Service provider status code  Optional.
        /// </summary>
        public string ProviderStatusId { get; set; }

        /// <summary>
        /// Service provider status description  Optional.
        /// </summary>
        public string ProviderStatusName { get; set; }

        /// <summary>
        /// Is partial amount specified
        /// </summary>
        public bool IsPartialAmountSpecified { get; set; }

        /// <summary>
        /// Partial amount  Individual transaction amount.
        /// </summary>
        public decimal PartialAmount { get; set; }

        /// <summary>
        /// Payable amount set
        /// </summary>
        public bool IsPayableAmountSpecified { get; set; }

        /// <summary>
        /// Payable amount
        /// </summary>
        public decimal PayableAmount { get; set; }

        /// <summary>
        /// Note. Optional.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Currency Code
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Document date
        /// </summary>
        public string DocumentDate { get; set; }

        /// <summary>
        /// Document issue date
        /// </summary>
        public string DocumentIssueDate { get; set; }

        /// <summary>
        /// Reason code is set
        /// </summary>
        public bool IsDocumentReasonCodeSpecified { get; set; }

        /// <summary>
        /// Document reason code
        /// </summary>
        public string DocumentReasonCode { get; set; }

        /// <summary>
        /// Electronic document status
        /// </summary>
        public ElectronicDocumentStatusEnum ElectronicDocumentStatus { get; set; }

        /// <summary>
        /// Supplier identifier
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// Supplier GLN
        /// </summary>
        public string SupplierGln { get; set; }

        /// <summary>
        /// Buyer GLN
        /// </summary>
        public string BuyerGln { get; set; }
    }
}
