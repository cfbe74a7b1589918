namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Adds only the issued key to the base result fields.
    /// </summary>
    public class GenerateOrganizationApiKeyResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// System ID in FINA REST API
        /// </summary>
        public string ApiKey { get; set; }
    }
}
