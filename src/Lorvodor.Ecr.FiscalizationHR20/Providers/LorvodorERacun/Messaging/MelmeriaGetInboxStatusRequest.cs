namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Request model.</summary>
    public class MelmeriaGetInboxStatusRequest {

        /// <summary>
        /// Gets or sets companyVatNumber.
        /// </summary>
        public string CompanyVatNumber { get; set; }

        /// <summary>
        /// Gets or sets dateFrom.
        /// </summary>
        public string DateFrom { get; set; }

        /// <summary>
        /// Gets or sets dateTo.
        /// </summary>
        public string DateTo { get; set; }
    }
}
