using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing query inbox results
    /// </summary>
    public class QueryInboxResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// List of incoming documents
        /// </summary>
        public List<InboxDocumentListItem> Documents { get; set; }

        /// <summary>
        /// Initialize a new instance of QueryInboxResponse
        /// </summary>
        public QueryInboxResponse()
        {
            // Starts empty rather than null, so an inbox query with no matches enumerates as zero
            // documents.
            Documents = new List<InboxDocumentListItem>();
        }
    }
}
