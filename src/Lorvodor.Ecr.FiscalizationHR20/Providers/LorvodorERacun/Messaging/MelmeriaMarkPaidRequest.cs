namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Request model.</summary>
    public class MelmeriaMarkPaidRequest {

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
        /// Gets or sets paidDate.
        /// </summary>
        public string PaidDate { get; set; }

        /// <summary>
        /// Gets or sets paidAmount.
        /// </summary>
        public string PaidAmount { get; set; }

        /// <summary>
        /// Gets or sets paymentMethod.
        /// </summary>
        public string PaymentMethod { get; set; }
    }
}
