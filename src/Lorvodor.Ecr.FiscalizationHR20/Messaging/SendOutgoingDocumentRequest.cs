using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for sending outgoing document to Fina
    /// </summary>
    public class SendOutgoingDocumentRequest : FiscalizationRequestBase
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
        /// Document to send
        /// </summary>
        public ElectronicDocument Document { get; set; }
    }
}
