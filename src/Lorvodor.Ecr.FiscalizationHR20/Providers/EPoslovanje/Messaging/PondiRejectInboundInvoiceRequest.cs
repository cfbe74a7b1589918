/*
 * JSON body for rejecting a received invoice. RejectionType is a non-nullable numeric code that is
 * sent as 0 if left unset, and RejectionDate is preformatted text.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiRejectInboundInvoiceRequest
    {
        /// <summary>
        /// Reason of invoice rejection.
        /// </summary>
        [JsonProperty("rejectionReason")]
        public string RejectionReason { get; set; }
        
        [JsonProperty("rejectionType")]
        public int RejectionType { get; set; }
        
        [JsonProperty("rejectionDate")]
        public string RejectionDate { get; set; }
    }
}
