/*
 * JSON shape of one outbox entry. It holds document, party and amount data, a status string, and
 * nested status history and e-reporting lists typed by the two classes below. The field set
 * matches the inbox and single-document status responses, yet each file keeps its own nested
 * classes, so any shape change has to be repeated in each. All timestamps stay strings for the
 * caller to parse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiQueryOutboxResponse
    {
        #region Properties
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("insertedOn")]
        public string InsertedOn { get; set; }
        [JsonProperty("modifiedOn")]
        public string ModifiedOn { get; set; }
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }
        [JsonProperty("documentType")]
        public string DocumentType { get; set; }
        [JsonProperty("issuedOn")]
        public string IssuedOn { get; set; }
        /// <summary>
        /// Amount is non-nullable. A missing key yields 0, and a JSON null causes Newtonsoft to
        /// throw during deserialization.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonProperty("supplierPartyName")]
        public string SupplierPartyName { get; set; }
        [JsonProperty("supplierPartyVATId")]
        public string SupplierPartyVATId { get; set; }
        [JsonProperty("supplierPartyBusinessUnit")]
        public string SupplierPartyBusinessUnit { get; set; }
        [JsonProperty("supplierPartyGLN")]
        public string SupplierPartyGLN { get; set; }
        [JsonProperty("customerPartyName")]
        public string CustomerPartyName { get; set; }
        [JsonProperty("customerPartyVATId")]
        public string CustomerPartyVATId { get; set; }
        [JsonProperty("customerPartyBusinessUnit")]
        public string CustomerPartyBusinessUnit { get; set; }
        [JsonProperty("customerPartyGLN")]
        public string CustomerPartyGLN { get; set; }
        
        /// <summary>
        /// Status arrives as text, while the outbox query filters by an int status, so mapping
        /// between them is the caller's job.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusHistory")]
        public List<PondiQueryOutboxStatusHistory> StatusHistory { get; set; }

        /// <summary>
        /// Null when the key is missing and empty when the array is empty. Each element describes
        /// one e-reporting request and its outcome.
        /// </summary>
        [JsonProperty("eReportingRequests")]
        public List<PondiQueryOutboxEReportingRequest> EReportingRequests { get; set; }
        #endregion

    }
    public class PondiQueryOutboxStatusHistory
    {
        /// <summary>
        /// CreatedOn is kept as text exactly as sent, so ordering entries by time requires parsing
        /// first.
        /// </summary>
        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }
        
        /// <summary>
        /// Related status for the invoice.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        
        /// <summary>
        /// Text related to status for the invoice.
        /// </summary>
        [JsonProperty("statusText")]
        public string StatusText { get; set; }
        
        [JsonProperty("note")]
        public string Note { get; set; }
        
        /// <summary>
        /// PartialAmount is non-nullable, so history entries without a partial payment read as 0.
        /// </summary>
        [JsonProperty("partialAmount")]
        public decimal PartialAmount { get; set; }
    }
    public class PondiQueryOutboxEReportingRequest
    {
        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        /// <summary>
        /// Type has no null state, so an absent key reads as 0.
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }
        
        [JsonProperty("completedOn")]
        public string CompletedOn { get; set; }
        
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        
        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }
        
        /// <summary>
        /// Nullable, so requests without payment details keep null rather than 0. PaymentType and
        /// RejectionType below behave the same way.
        /// </summary>
        [JsonProperty("paidAmount")]
        public decimal? PaidAmount { get; set; }
        
        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }
        
        [JsonProperty("paymentType")]
        public int? PaymentType { get; set; }
        
        [JsonProperty("referenceId")]
        public string ReferenceId { get; set; }
        
        [JsonProperty("rejectionDate")]
        public string RejectionDate { get; set; }
        
        [JsonProperty("rejectionReason")]
        public string RejectionReason { get; set; }
        
        [JsonProperty("rejectionType")]
        public int? RejectionType { get; set; }

        /// <summary>
        /// Indicator does request process?
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
