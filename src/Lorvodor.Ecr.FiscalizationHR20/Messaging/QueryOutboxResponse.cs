using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing query outbox results
    /// </summary>
    public class QueryOutboxResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// List of outgoing documents
        /// </summary>
        public List<OutboxDocumentListItem> Documents { get; set; }

        /// <summary>
        /// Initialize a new instance of QueryOutboxResponse
        /// </summary>
        public QueryOutboxResponse()
        {
            // Starts empty rather than null, so an outbox query with no matches enumerates as zero
            // documents.
            Documents = new List<OutboxDocumentListItem>();
        }
    }
}
