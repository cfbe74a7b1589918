/*
 * JSON reply to a status change, returning the record id, the change time as text and the numeric
 * status.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiChangeStatusResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("changedOn")]
        public string ChangedOn { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
