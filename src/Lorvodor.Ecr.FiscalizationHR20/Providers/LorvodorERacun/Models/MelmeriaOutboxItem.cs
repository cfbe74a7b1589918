namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models
{
    /// <summary>
    /// Outbox list entry. Unlike MelmeriaInboxItem, ExternalStatus is a plain string rather than a
    /// structured status. This entry carries CustomerVatNumber and DocumentEdiType, which the inbox
    /// entry lacks, and names the supplier through SupplierName instead of DocumentSenderName.
    /// Amount, Created, Modified and IssuedDateTime are strings, so any sum, sort or date
    /// comparison needs explicit parsing. A string sort of amounts does not follow numeric order.
    /// </summary>
    public class MelmeriaOutboxItem {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets supplierName.
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// Gets or sets documentReceiverName.
        /// </summary>
        public string DocumentReceiverName { get; set; }

        /// <summary>
        /// Gets or sets documentNumber.
        /// </summary>
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Gets or sets internalStatus.
        /// </summary>
        public string InternalStatus { get; set; }

        /// <summary>
        /// Gets or sets externalStatus.
        /// </summary>
        public string ExternalStatus { get; set; }

        /// <summary>
        /// Gets or sets supplierVatNumber.
        /// </summary>
        public string SupplierVatNumber { get; set; }

        /// <summary>
        /// Gets or sets customerVatNumber.
        /// </summary>
        public string CustomerVatNumber { get; set; }

        /// <summary>
        /// Gets or sets supplierGln.
        /// </summary>
        public string SupplierGln { get; set; }

        /// <summary>
        /// Gets or sets customerGln.
        /// </summary>
        public string CustomerGln { get; set; }

        /// <summary>
        /// Gets or sets supplierBusinessUnit.
        /// </summary>
        public string SupplierBusinessUnit { get; set; }

        /// <summary>
        /// Gets or sets customerBusinessUnit.
        /// </summary>
        public string CustomerBusinessUnit { get; set; }

        /// <summary>
        /// Gets or sets amount.
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// Gets or sets currency.
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets created.
        /// </summary>
        public string Created { get; set; }

        /// <summary>
        /// Gets or sets issuedDateTime.
        /// </summary>
        public string IssuedDateTime { get; set; }

        /// <summary>
        /// Gets or sets modified.
        /// </summary>
        public string Modified { get; set; }

        /// <summary>
        /// Gets or sets documentEdiType.
        /// </summary>
        public string DocumentEdiType { get; set; }
    }
}
