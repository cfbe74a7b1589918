using System;
using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Authentication;
namespace Lorvodor.Ecr.FiscalizationHR20.Models
{
    /// <summary>
    /// Contains properties needed for library configuration.
    /// </summary>
    public class FiscalizationProviderSettings
    {
        /// <summary>
        /// Defaults target production; preprod is used only after IsProduction is set to false.
        /// </summary>
        public FiscalizationProviderSettings()
        {
            IsProduction = true;
            // Nested settings start non-null so callers can assign their members directly; the
            // setters still accept null.
            Organization = new OrganizationSettings();
            Authentication = new AuthenticationSettings();
            // The dictionary uses the default ordinal, case-sensitive comparer, so a lookup key
            // must match a stored key's case exactly.
            ProviderCustomConfiguration = new Dictionary<string, string> {};
        }

        /// <summary>
        ///Type of ECR provider used currently in library.
        /// </summary>
        public FiscalizationProviderType ProviderType { get; set; }

        /// <summary>
        /// Provider authentication type.
        /// </summary>
        public ProviderAuthenticationTypeEnum ProviderAuthenticationType { get; set; }

        /// <summary>
        /// Information about organization that uses library.
        /// </summary>
        public OrganizationSettings Organization { get; set; }

        /// <summary>
        /// Authentication information for organization that uses library.
        /// </summary>
        public AuthenticationSettings Authentication { get; set; }

        /// <summary>
        /// Provider specific parameters
        /// </summary>
        public Dictionary<string, string> ProviderCustomConfiguration { get; set; }

        /// <summary>
        /// Production or preprod environment?
        /// </summary>
        public bool IsProduction { get; set; }

        /// <summary>
        /// Identifier of the accounting software application. Mandatory element. Value received upon registration of the accounting software application on FINA’s official WEB site
        /// </summary>
        public string SoftwareId { get; set; }
    }
}
