using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response containing API usage metrics
    /// </summary>
    public class GetApiUsageInfoResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// List of API usage metrics for the requested period
        /// </summary>
        public List<ApiUsageMetric> Metrics { get; set; }
        
        public GetApiUsageInfoResponse()
        {
            // Starts as an empty list, so callers can enumerate Metrics even when no usage was
            // filled in.
            Metrics = new List<ApiUsageMetric>();
        }
    }
}
