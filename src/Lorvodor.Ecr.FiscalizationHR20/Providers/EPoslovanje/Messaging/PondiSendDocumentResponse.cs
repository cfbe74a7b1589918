/*
 * JSON reply to sending a document. It holds the returned id, the insertion time as text and a
 * message.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiSendDocumentResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("insertedOn")]
        public string InsertedOn { get; set; }
        
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
