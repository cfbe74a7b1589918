using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing document statuses keyed by document identifier
    /// </summary>
    public class FetchDocumentStatusesResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Document statuses keyed by document identifier
        /// </summary>
        public Dictionary<string, ElectronicDocumentStatus> Results { get; set; }

        public FetchDocumentStatusesResponse()
        {
            // Starts empty rather than null, so a failed call still yields an enumerable Results
            // keyed by document identifier.
            Results = new Dictionary<string, ElectronicDocumentStatus>();
        }
    }
}
