/*
 * Shared base of the request types: ProviderSettings selects the provider configuration, and
 * CustomProperties starts as an empty dictionary rather than null.
 */
using Lorvodor.Ecr.FiscalizationHR20.Models;
using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public abstract class FiscalizationRequestBase
    {
        public FiscalizationProviderSettings ProviderSettings { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; } = new Dictionary<string, string>();
    }
}
