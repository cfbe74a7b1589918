using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for getting incoming document fiscalization status
    /// from seller perspective
    /// </summary>
    public class GetIncomingDocumentFiskStatusRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// ID of the document in the system
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
