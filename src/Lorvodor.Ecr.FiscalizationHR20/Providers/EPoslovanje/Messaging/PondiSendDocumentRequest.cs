using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiSendDocumentRequest
    {
        [JsonProperty("document")]
        public string Document { get; set; }
        
        /// <summary>
        /// Left null, it is still written as JSON null under default serializer settings.
        /// </summary>
        [JsonProperty("softwareId")]
        public string SoftwareId { get; set; }
        
        /// <summary>
        /// Send as attachment of an email instead of sending instructions by API directly?
        /// </summary>
        [JsonProperty("sendAsEmail")]
        public bool SendAsEmail { get; set; }
    }
}
