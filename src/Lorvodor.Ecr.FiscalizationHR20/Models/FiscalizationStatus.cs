using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
namespace Lorvodor.Ecr.FiscalizationHR20.Models
{
    public class FiscalizationStatus
    {
        public FiscalizationStatus()
        {
            // Set explicitly so a new instance reads None regardless of which enum member has the
            // value zero.
            Status = FiscalizationStatusEnum.None;
        }

        /// <summary>
        /// If and how the document is fiscalized
        /// </summary>
        public FiscalizationStatusEnum Status { get; set; }

        /// <summary>
        /// Date document was fiscalized
        /// </summary>
        public DateTime? FiscalizationDate { get; set; }

        /// <summary>
        /// If document was not fiscalized, error code might be available
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Description of error occured when attempting to fiscalize document
        /// </summary>
        public string ErrorDescription { get; set; }
    }
}
