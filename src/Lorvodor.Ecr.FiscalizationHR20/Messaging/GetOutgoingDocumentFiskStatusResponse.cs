using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing outgoing document fiscalization status information
    /// </summary>
    public class GetOutgoingDocumentFiskStatusResponse : FiscalizationResponseBase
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
        /// Payment report status
        /// </summary>
        public FiscalizationStatus PaymentReport { get; set; }

        /// <summary>
        /// Delivery report status
        /// </summary>
        public FiscalizationStatus DeliveryReport { get; set; }

        /// <summary>
        /// Initialize a new instance of GetOutgoingDocumentFiskStatusResponse
        /// </summary>
        public GetOutgoingDocumentFiskStatusResponse()
        {
            // All three statuses start as empty objects, so readers need no null checks. An empty
            // status means nothing was filled in, not that a report failed.
            Fiscalization = new FiscalizationStatus();
            PaymentReport = new FiscalizationStatus();
            DeliveryReport = new FiscalizationStatus();
        }
    }
}
