/*
 * JSON body for changing a document's status. Status is sent as a number, ChangedOn as
 * preformatted text, and PartialPaymentAmount may be null.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiChangeStatusRequest
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("changedOn")]
        public string ChangedOn { get; set; }
        
        [JsonProperty("note")]
        public string Note { get; set; }
        [JsonProperty("partialPaymentAmount")]
        public decimal? PartialPaymentAmount { get; set; }
    }
}
