using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for reporting an undelivered document
    /// </summary>
    public class ReportUndeliveredDocumentRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Sender's supplier ID
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// Sender document ID
        /// </summary>
        public string SupplierInvoiceId { get; set; }

        /// <summary>
        /// Receiving organization's buyer ID (VAT number prefixed with country, e.g., "HR:12345678901")
        /// </summary>
        public string BuyerId { get; set; }

        /// <summary>
        /// Additional identifier for the buyer
        /// </summary>
        public string BuyerAdditionalId { get; set; }

        /// <summary>
        /// Document to report as undelivered
        /// </summary>
        public ElectronicDocument Document { get; set; }
    }
}
