using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for getting outgoing document fiscalization status
    /// from seller perspective
    /// </summary>
    public class GetOutgoingDocumentFiskStatusRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// ID of the document in the system
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
