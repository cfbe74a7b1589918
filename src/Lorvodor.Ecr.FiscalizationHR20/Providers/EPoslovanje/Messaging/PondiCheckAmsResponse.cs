/*
 * JSON reply to the schema and identifier check. PublishedOnAms and MpsEndpoint both arrive as
 * strings rather than typed values, so callers must interpret their text themselves.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiCheckAmsResponse
    {
        [JsonProperty("schema")]
        public string Schema { get; set; }
        [JsonProperty("identifier")]
        public string Identifier { get; set; }
        [JsonProperty("publishedOnAms")]
        public string PublishedOnAms { get; set; }
        [JsonProperty("mpsEndpoint")]
        public string MpsEndpoint { get; set; }
    }
}
