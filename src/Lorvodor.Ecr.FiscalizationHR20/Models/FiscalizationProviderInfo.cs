using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
namespace Lorvodor.Ecr.FiscalizationHR20.Models
{
    /// <summary>
    /// Holds basic information about ECR provider that is used
    /// </summary>
    public class FiscalizationProviderInfo
    {
        /// <summary>
        /// Type of ECR provider
        /// </summary>
        public FiscalizationProviderType ProviderType { get; set; }

        /// <summary>
        /// Name of ECR provider
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ProviderAuthenticationType that provider supports
        /// </summary>
        public ProviderAuthenticationType[] AuthenticationTypes { get; set; }

        /// <summary>
        /// Is this name test provider. E.g. the same provider cannot be used in production and preprod unless the provider is marked as a test provider
        /// </summary>
        public bool IsTestProvider { get; set; }

        /// <summary>
        /// Is SoftwareID required
        /// </summary>
        public bool IsSoftwareIdRequired { get; set; }
        /// <summary>
        /// Protocol-level capabilities used by this provider.
        /// </summary>
        public FiscalizationProviderCapability[] Capabilities { get; set; }
    }
}
