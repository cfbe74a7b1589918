/*
 * JSON body carrying a schema and identifier pair, both sent as plain strings under the keys
 * shown.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiCheckAmsRequest
    {
        [JsonProperty("schema")]
        public string Schema { get; set; }
        [JsonProperty("identifier")]
        public string Identifier { get; set; }
    }
}
