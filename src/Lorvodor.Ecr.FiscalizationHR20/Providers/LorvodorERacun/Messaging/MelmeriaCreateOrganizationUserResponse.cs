namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaCreateOrganizationUserResponse {

        /// <summary>
        /// Gets or sets userId.
        /// </summary>
        public string UserId { get; set; }
    }
}
