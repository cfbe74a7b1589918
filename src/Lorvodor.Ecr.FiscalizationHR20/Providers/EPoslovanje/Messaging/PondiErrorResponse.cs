/*
 * JSON error body with an error summary and details; both stay null when their keys are absent.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        
        [JsonProperty("details")]
        public string Details { get; set; }
    }
}
