namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models {
    using System;

    /// <summary>OmniboxInboxExternalStatus model.</summary>
    public class OmniboxInboxExternalStatus {

        /// <summary>
        /// Gets or sets responseId.
        /// </summary>
        public string ResponseId { get; set; }

        /// <summary>
        /// Gets or sets requestId.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Gets or sets responseDateTime.
        /// </summary>
        public DateTime? ResponseDateTime { get; set; }

        /// <summary>
        /// Gets or sets successful.
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Gets or sets errorCode.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets errorMessage.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets invalidRecordNumber.
        /// </summary>
        public int? InvalidRecordNumber { get; set; }

        /// <summary>
        /// Gets or sets retryRecommended.
        /// </summary>
        public bool? RetryRecommended { get; set; }

    }
}
