using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
    /// <summary>
    /// Represents provider authentication type
    /// </summary>
    public class ProviderAuthenticationType
    {
        /// <summary>
        /// Authentication type
        /// </summary>
        public ProviderAuthenticationTypeEnum Type { get; set; }

        /// <summary>
        /// Authentication name
        /// </summary>
        public string Name { get; set; }
    }
}
