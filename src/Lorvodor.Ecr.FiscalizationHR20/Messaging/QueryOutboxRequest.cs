using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for querying the outbox
    /// </summary>
    public class QueryOutboxRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// From what date to start filtering the outgoing documents
        /// </summary>
        public DateTime? DateFrom { get; set; }

        /// <summary>
        /// Up to what date to filter the outgoing documents
        /// </summary>
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// Filter by document status
        /// </summary>
        public DocumentStatusEnum DocumentStatus { get; set; }

        /// <summary>
        /// Specific document identifier to filter by
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
