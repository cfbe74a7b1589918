using System;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for marking an invoice as paid
    /// This endpoint is relevant only for sellers of public sector invoices
    /// </summary>
    public class MarkInvoiceAsPaidRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// ID of the document in the system
        /// </summary>
        public string DocumentIdentifier { get; set; }
        
        /// <summary>
        /// Document identifier/reference number
        /// </summary>
        public string DocumentNumber { get; set; }
        
        /// <summary>
        /// Supplier's tax number (VAT ID)
        /// </summary>
        public string SupplierTaxNumber { get; set; }
        
        /// <summary>
        /// Buyer's tax number (VAT ID)
        /// </summary>
        public string BuyerTaxNumber { get; set; }
        
        /// <summary>
        /// Document issue date (UBL parameter /Invoice/IssueDate)
        /// </summary>
        public DateTime DocumentIssueDate { get; set; }
        
        /// <summary>
        /// Payment date (UBL parameter /Invoice/PaymentMeans/PaymentDueDate)
        /// </summary>
        public DateTime PaymentDate { get; set; }
        
        /// <summary>
        /// Payment method
        /// </summary>
        public string PaymentMethod { get; set; }
        
        /// <summary>
        /// Paid amount (UBL parameter /Invoice/LegalMonetaryTotal/PayableAmount)
        /// </summary>
        public decimal PaidAmount { get; set; }
    }
}
