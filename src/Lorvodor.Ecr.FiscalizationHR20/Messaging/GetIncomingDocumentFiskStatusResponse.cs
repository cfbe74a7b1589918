using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing incoming document fiscalization status information
    /// </summary>
    public class GetIncomingDocumentFiskStatusResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Document identifier
        /// </summary>
        public string DocumentIdentifier { get; set; }

        /// <summary>
        /// Fiscalization status
        /// </summary>
        public FiscalizationStatus Fiscalization { get; set; }

        /// <summary>
        /// Rejection report status
        /// </summary>
        public FiscalizationStatus RejectionReport { get; set; }

        /// <summary>
        /// Initialize a new instance of GetIncomingDocumentFiskStatusResponse
        /// </summary>
        public GetIncomingDocumentFiskStatusResponse()
        {
            // Both statuses start as empty objects, so readers can access their fields without
            // null checks even when a handler leaves one unfilled.
            Fiscalization = new FiscalizationStatus();
            RejectionReport = new FiscalizationStatus();
        }
    }
}
