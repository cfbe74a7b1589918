/*
 * Result of an API usage query, exposed to COM: success flag, errors, the provider's raw request
 * and response, usage metrics and extra key/value data, which SerializeToJson turns into one JSON
 * string.
 */
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging.GetApiUsageResponse")]
    public class GetApiUsageResponse
    {
        public bool Success { get; set; }
        public FiscalizationError[] Errors { get; set; }
        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }

        public ApiUsageMetric[] Metrics { get; set; }
        public ComDictionary[] AdditionalData { get; set; }

        public GetApiUsageResponse()
        {
            // Errors and AdditionalData start empty, but Metrics stays null until set and is then
            // written as null in the JSON.
            Errors = new FiscalizationError[0];
            AdditionalData = new ComDictionary[0];
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
