using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for fetching statuses of multiple documents
    /// </summary>
    public class FetchDocumentStatusesRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Identifiers of the documents in the system
        /// </summary>
        public List<string> DocumentIdentifiers { get; set; }
    }
}
