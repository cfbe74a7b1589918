namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>
    /// Response model. ApiKey is a plain string and stays null until set.
    /// </summary>
    public class MelmeriaGenerateOrganizationApiKeyResponse {

        /// <summary>
        /// Gets or sets apiKey.
        /// </summary>
        public string ApiKey { get; set; }
    }
}
