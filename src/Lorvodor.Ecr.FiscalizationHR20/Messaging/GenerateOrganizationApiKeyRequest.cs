using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Only the OIB of the organization or its reseller is sent.
    /// </summary>
    public class GenerateOrganizationApiKeyRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// OIB (Personal Identification Number) of legal entity (organization or its reseller)
        /// </summary>
        public string VatNumber { get; set; }
    }
}
