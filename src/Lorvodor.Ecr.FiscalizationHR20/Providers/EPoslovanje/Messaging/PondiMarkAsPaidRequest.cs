/*
 * JSON body for recording a payment, with the amount as a decimal, the date as preformatted text
 * and the payment type as a numeric code.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiMarkAsPaidRequest
    {
        [JsonProperty("paidAmount")]
        public decimal PaidAmount { get; set; }
        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }
        [JsonProperty("paymentType")]
        public int PaymentType { get; set; }
    }
}
