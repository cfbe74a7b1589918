namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaRegisterOrganizationResponse {

        /// <summary>
        /// Gets or sets organizationId.
        /// </summary>
        public string OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets statusCode.
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// Gets or sets statusMessage.
        /// </summary>
        public string StatusMessage { get; set; }
    }
}
