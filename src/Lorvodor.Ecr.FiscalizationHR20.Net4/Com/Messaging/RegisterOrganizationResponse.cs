/*
 * Returns the registration outcome: a success flag, errors, the provider's raw request and
 * response, an OrganizationId string and extra key-value data, written to JSON by SerializeToJson.
 */
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    public class RegisterOrganizationResponse
    {
        public bool Success { get; set; }
        public FiscalizationError[] Errors { get; set; }
        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }
        public string OrganizationId { get; set; }
        public ComDictionary[] AdditionalData { get; set; }

        /// <summary>
        /// Errors and AdditionalData begin as empty arrays, not null.
        /// </summary>
        public RegisterOrganizationResponse()
        {
            Errors = new FiscalizationError[] { };
            AdditionalData = new ComDictionary[] { };
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
