using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for changing incoming document status
    /// </summary>
    public class ChangeIncomingDocumentStatusRequest : FiscalizationRequestBase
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
        /// Document issue date
        /// </summary>
        public DateTime DocumentIssueDate { get; set; }
        
        /// <summary>
        /// Date of status change
        /// </summary>
        public DateTime StatusChangeDate { get; set; }
        
        /// <summary>
        /// New document status
        /// </summary>
        public DocumentStatusEnum UpdatedDocumentStatus { get; set; }
        
        /// <summary>
        /// Reason code for status change
        /// For REJECTED status: OTHER, DATA_ERROR_VAT_NUMBER or DATA_ERROR_DESCRIPTION_OR_PRICE
        /// </summary>
        public string ReasonCode { get; set; }
        
        /// <summary>
        /// Additional notes
        /// </summary>
        public string Note { get; set; }
        
        /// <summary>
        /// Partial amount for PARTIAL_PAYMENT status
        /// </summary>
        public decimal? PartialAmount { get; set; }
        
        /// <summary>
        /// Currency code
        /// </summary>
        public string DocumentCurrencyCode { get; set; }
        
        /// <summary>
        /// Defaults are set here, so a request filled with only document fields still carries a
        /// change date and a currency.
        /// </summary>
        public ChangeIncomingDocumentStatusRequest()
        {
            // Local machine time at construction, not UTC and not send time; assign it explicitly
            // when the change happened earlier.
            StatusChangeDate = DateTime.Now;
            // Stays EUR unless the caller overwrites it.
            DocumentCurrencyCode = "EUR"; // Default currency
        }
    }
}
