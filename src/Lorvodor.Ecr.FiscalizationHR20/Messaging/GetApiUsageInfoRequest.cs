using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request for api usage information available in system configured by API KEY
    /// </summary>
    public class GetApiUsageInfoRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Periodicity - whether you need requests from year or for month or from date to date from the year or month
        /// </summary>
        public ApiUsagePeriodTypeEnum PeriodType { get; set; }
        
        /// <summary>
        /// Optional - If Provider is reseller then this parameter indicates for which legal entity you want to ask for api usage info
        /// </summary>
        public string CompanyVatNumber { get; set; }
        
        /// <summary>
        /// Filter by particular year - required when PeriodType is YEAR or MONTH or PERIOD
        /// </summary>
        public int? Year { get; set; }
        
        /// <summary>
        /// Filter by particular month - required when PeriodType is MONTH or PERIOD
        /// </summary>
        public int? Month { get; set; }
        
        /// <summary>
        /// Filter by date from - Optional - Beware that date must not be beyond 15 days from your desired 'TO' date and must be in the same year and month - required when PeriodType is PERIOD
        /// </summary>
        public DateTime? DateFrom { get; set; }
        
        /// <summary>
        /// Filter by date to - Beware that date must not be beyond 15 days from your desired 'FROM' date and must be in the same year and month - required when PeriodType is PERIOD
        /// </summary>
        public DateTime? DateTo { get; set; }
    }
}
