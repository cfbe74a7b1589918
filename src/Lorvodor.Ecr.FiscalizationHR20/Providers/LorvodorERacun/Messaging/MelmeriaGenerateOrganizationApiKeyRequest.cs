namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>
    /// Request model that identifies the organization only by its VAT number.
    /// </summary>
    public class MelmeriaGenerateOrganizationApiKeyRequest {

        /// <summary>
        /// Gets or sets vatNumber.
        /// </summary>
        public string VatNumber { get; set; }
    }
}
