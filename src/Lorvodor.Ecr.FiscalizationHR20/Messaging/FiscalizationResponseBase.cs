/*
 * Shared base of the response types: Success flags the outcome, Errors and AdditionalData start
 * empty so callers can add to them directly, and the raw provider texts are kept.
 */
using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public abstract class FiscalizationResponseBase
    {
        public bool Success { get; set; }
        public List<FiscalizationError> Errors { get; set; } = new List<FiscalizationError>();
        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }
        public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();
    }
}
