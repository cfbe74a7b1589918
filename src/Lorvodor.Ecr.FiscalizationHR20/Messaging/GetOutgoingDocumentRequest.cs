using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for getting outgoing document by ID
    /// </summary>
    public class GetOutgoingDocumentRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// ID of the document in the system
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
