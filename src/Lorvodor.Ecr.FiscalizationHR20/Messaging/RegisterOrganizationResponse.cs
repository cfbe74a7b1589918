namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response from the server after organization registration
    /// </summary>
    public class RegisterOrganizationResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Organization ID assigned by FINA
        /// </summary>
        public string OrganizationId { get; set; }
    }
}
