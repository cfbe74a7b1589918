namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Request model.</summary>
    public class MelmeriaRegisterOrganizationRequest {

        /// <summary>
        /// Gets or sets companyVatNumber.
        /// </summary>
        public string CompanyVatNumber { get; set; }

        /// <summary>
        /// Gets or sets companyName.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets companyAddressStreet.
        /// </summary>
        public string CompanyAddressStreet { get; set; }

        /// <summary>
        /// Gets or sets companyAddressCity.
        /// </summary>
        public string CompanyAddressCity { get; set; }

        /// <summary>
        /// Gets or sets companyAddressPostalCode.
        /// </summary>
        public string CompanyAddressPostalCode { get; set; }

        /// <summary>
        /// Gets or sets companyAddressState.
        /// </summary>
        public string CompanyAddressState { get; set; }

        /// <summary>
        /// Gets or sets companyAddressCountry.
        /// </summary>
        public string CompanyAddressCountry { get; set; }

        /// <summary>
        /// Gets or sets mpsRegister.
        /// </summary>
        public bool MpsRegister { get; set; }

        /// <summary>
        /// Gets or sets routingAddress.
        /// </summary>
        public string RoutingAddress { get; set; }
    }
}
