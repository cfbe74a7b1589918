namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging
{
    /// <summary>
    /// Request model for rejecting a document. Every field, including the dates and the reason
    /// code, is a plain string. Nothing here checks format or presence, so values pass through
    /// exactly as the caller sets them.
    /// </summary>
    public class MelmeriaRejectDocumentRequest
    {
        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets documentNumber.
        /// </summary>
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Gets or sets issueDate.
        /// </summary>
        public string IssueDate { get; set; }

        /// <summary>
        /// Gets or sets senderVatNumber.
        /// </summary>
        public string SenderVatNumber { get; set; }

        /// <summary>
        /// Gets or sets receiverVatNumber.
        /// </summary>
        public string ReceiverVatNumber { get; set; }

        /// <summary>
        /// Gets or sets rejectionDate.
        /// </summary>
        public string RejectionDate { get; set; }

        /// <summary>
        /// Gets or sets rejectionReasonCode.
        /// </summary>
        public string RejectionReasonCode { get; set; }

        /// <summary>
        /// Gets or sets rejectionReason.
        /// </summary>
        public string RejectionReason { get; set; }

        /// <summary>
        /// Gets or sets rejectionReasonDescription.
        /// </summary>
        public string RejectionReasonDescription { get; set; }
    }
}
