namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>
    /// Request model. The VAT number is the only lookup key sent.
    /// </summary>
    public class MelmeriaFindOrganizationByVatNumberRequest {

        /// <summary>
        /// Gets or sets vatNumber.
        /// </summary>
        public string VatNumber { get; set; }
    }
}
