namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    using System;

    /// <summary>Response model.</summary>
    public class MelmeriaDocumentGetStatusResponse {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets documentSenderName.
        /// </summary>
        public string DocumentSenderName { get; set; }

        /// <summary>
        /// Gets or sets documentReceiverName.
        /// </summary>
        public string DocumentReceiverName { get; set; }

        /// <summary>
        /// Gets or sets documentSenderVatNumber.
        /// </summary>
        public string DocumentSenderVatNumber { get; set; }

        /// <summary>
        /// Gets or sets documentReceiverVatNumber.
        /// </summary>
        public string DocumentReceiverVatNumber { get; set; }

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
        /// Gets or sets fiscalizationDetails.
        /// </summary>
        public Fiscalizationdetails FiscalizationDetails { get; set; }

        /// <summary>
        /// Gets or sets reportingDetails.
        /// </summary>
        public Reportingdetails ReportingDetails { get; set; }
    }

    /// <summary>Fiscalizationdetails model.</summary>
    public class Fiscalizationdetails {

        /// <summary>
        /// Gets or sets successful.
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Gets or sets errorMessage.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets errorCode.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets shouldRetry.
        /// </summary>
        public bool ShouldRetry { get; set; }

        /// <summary>
        /// Gets or sets timestamp.
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }

        /// <summary>
        /// Gets or sets fiscalizationRequestId.
        /// </summary>
        public string FiscalizationRequestId { get; set; }

        /// <summary>
        /// Gets or sets fiscalizationResponseId.
        /// </summary>
        public string FiscalizationResponseId { get; set; }

        /// <summary>
        /// Gets or sets fiscalizationType.
        /// </summary>
        public string FiscalizationType { get; set; }
    }

    /// <summary>Reportingdetails model.</summary>
    public class Reportingdetails {

        /// <summary>
        /// Gets or sets successful.
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Gets or sets errorMessage.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets errorCode.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets shouldRetry.
        /// </summary>
        public bool ShouldRetry { get; set; }

        /// <summary>
        /// Gets or sets timestamp.
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }

        /// <summary>
        /// Gets or sets reportingRequestId.
        /// </summary>
        public string ReportingRequestId { get; set; }

        /// <summary>
        /// Gets or sets reportingResponseId.
        /// </summary>
        public string ReportingResponseId { get; set; }

        /// <summary>
        /// Gets or sets fiscalizationType.
        /// </summary>
        public string FiscalizationType { get; set; }
    }
}
