namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Request model.</summary>
    public class MelmeriaGetPdfRequest {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets companyVatNumber.
        /// </summary>
        public string CompanyVatNumber { get; set; }
    }
}
