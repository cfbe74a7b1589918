/*
 * JSON reply that carries a fetched document as one string under the key document.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiGetDocumentResponse
    {
        [JsonProperty("document")]
        public string Document { get; set; }
    }
}
