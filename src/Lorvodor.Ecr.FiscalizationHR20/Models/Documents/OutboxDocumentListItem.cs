/*
 * Provider-neutral row for one document in an outbox listing, holding data only. It follows
 * InboxDocumentListItem but leads with buyer fields instead of supplier registration fields, and
 * its property order differs, so match members by name rather than position.
 */
using System;
using System.Xml.Serialization;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
namespace Lorvodor.Ecr.FiscalizationHR20.Models.Documents
{
    public class OutboxDocumentListItem
    {
        public string DocumentId { get; set; }
        public DocumentTypeEnum DocumentType { get; set; }
        public string BuyerId { get; set; }
        public string BuyerAdditionalId { get; set; }
        public string BuyerRegistrationName { get; set; }
        public string SupplierDocumentId { get; set; }
        public bool IsDocumentStatusSpecified { get; set; }
        public DocumentStatusEnum DocumentStatus { get; set; }
        public string ProviderStatusId { get; set; }
        public string ProviderStatusName { get; set; }
        /// <summary>
        /// PayableAmount is a non-nullable decimal that defaults to 0, so a real zero amount and a
        /// missing one look alike unless this flag is checked.
        /// </summary>
        public bool IsPayableAmountSpecified { get; set; }
        public decimal PayableAmount { get; set; }
        public string Note { get; set; }
        public string Currency { get; set; }
        public DateTime? DocumentDate { get; set; }
        public DateTime? DocumentIssueDate { get; set; }
        public bool IsDocumentReasonCodeSpecified { get; set; }
        public string DocumentReasonCode { get; set; }
        public ElectronicDocumentStatusEnum ElectronicDocumentStatus { get; set; }
        public string SupplierId { get; set; }
        public string SupplierGln { get; set; }
        public string BuyerGln { get; set; }
        public DateTime? DateInserted { get; set; }
    }
}
