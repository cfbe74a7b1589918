namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaFindOrganizationByVatNumberResponse {

        /// <summary>
        /// Gets or sets fullName.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets vatNumber.
        /// </summary>
        public string VatNumber { get; set; }

        /// <summary>
        /// Gets or sets localBusinessId.
        /// </summary>
        public string LocalBusinessId { get; set; }

        /// <summary>
        /// Gets or sets dunsNumber.
        /// </summary>
        public string DunsNumber { get; set; }

        /// <summary>
        /// Gets or sets gln.
        /// </summary>
        public string Gln { get; set; }

        /// <summary>
        /// Gets or sets peppolId.
        /// </summary>
        public string PeppolId { get; set; }

        /// <summary>
        /// Gets or sets addressContact.
        /// </summary>
        public string AddressContact { get; set; }

        /// <summary>
        /// Gets or sets addressCity.
        /// </summary>
        public string AddressCity { get; set; }

        /// <summary>
        /// Gets or sets addressPostalCode.
        /// </summary>
        public string AddressPostalCode { get; set; }

        /// <summary>
        /// Gets or sets addressState.
        /// </summary>
        public string AddressState { get; set; }

        /// <summary>
        /// Gets or sets addressExtraLine1.
        /// </summary>
        public string AddressExtraLine1 { get; set; }

        /// <summary>
        /// Gets or sets addressExtraLine2.
        /// </summary>
        public string AddressExtraLine2 { get; set; }

        /// <summary>
        /// Gets or sets addressExtraLine3.
        /// </summary>
        public string AddressExtraLine3 { get; set; }

        /// <summary>
        /// Gets or sets webAddress.
        /// </summary>
        public string WebAddress { get; set; }

        /// <summary>
        /// Gets or sets organizationId.
        /// </summary>
        public string OrganizationId { get; set; }
    }
}
