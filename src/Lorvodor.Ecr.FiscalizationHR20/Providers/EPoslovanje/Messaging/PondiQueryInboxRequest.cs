/*
 * JSON filter for listing inbox documents by inserted, modified and issued ranges, with an
 * optional status and paging.
 */
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    public class PondiQueryInboxRequest
    {
        /// <summary>
        /// Range bounds are preformatted strings, so the caller chooses the date format the service
        /// expects, and any bound may be left null.
        /// </summary>
        [JsonProperty("insertedFrom")]
        public string InsertedFrom { get; set; }
        
        [JsonProperty("insertedTo")]
        public string InsertedTo { get; set; }
        
        [JsonProperty("modifiedFrom")]
        public string ModifiedFrom { get; set; }
        
        [JsonProperty("modifiedTo")]
        public string ModifiedTo { get; set; }
        
        [JsonProperty("issuedFrom")]
        public string IssuedFrom { get; set; }
        
        [JsonProperty("issuedTo")]
        public string IssuedTo { get; set; }
        
        /// <summary>
        /// Status of the invoice.
        /// </summary>
        [JsonProperty("status")]
        public int? Status { get; set; }
        
        /// <summary>
        /// Limit and Offset are nullable, so paging can be left unset on the object.
        /// </summary>
        [JsonProperty("limit")]
        public int? Limit { get; set; }
        
        [JsonProperty("offset")]
        public int? Offset { get; set; }
    }
}
