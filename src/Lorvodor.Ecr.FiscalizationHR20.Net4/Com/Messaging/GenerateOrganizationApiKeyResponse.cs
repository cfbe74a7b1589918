using System.Linq;
using System.Runtime.InteropServices;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    /// <summary>
    /// Response of API key generation operation
    /// </summary>
    [ComVisible(true)]
    public class GenerateOrganizationApiKeyResponse
    {
        /// <summary>
        /// Success flag - if this flag is true, the operation was successfully completed.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Errors collection. If the success flag is true, this collection is empty. 
        /// </summary>
        public FiscalizationError[] Errors { get; set; }

        /// <summary>
        /// Raw request sent to the provider - for logging
        /// </summary>
        public string ProviderRawRequest { get; set; }

        /// <summary>
        /// Raw response received from the provider - for logging
        /// </summary>
        public string ProviderRawResponse { get; set; }

        /// <summary>
        /// Additional documentation specific data which is returned from the providers
        /// </summary>
        public ComDictionary[] AdditionalData { get; set; }

        /// <summary>
        /// API key for API usage
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Returns a new instance of <see cref="GenerateOrganizationApiKeyResponse"/> for serialization
        /// </summary>
        public GenerateOrganizationApiKeyResponse()
        {
            // Empty arrays, not null, let a COM caller read Length directly. A new response
            // serializes both collections as [].
            this.Errors = new FiscalizationError[0];
            this.AdditionalData = new ComDictionary[0];
        }

        /// <summary>
        /// Serializes object current to JSON string
        /// </summary>
        /// <returns></returns>
        public string SerializeToJson()
        {
            // Uses Json.NET defaults. All public properties are written under their C# names,
            // including ApiKey in plain text once it is set.
            return JsonConvert.SerializeObject(this);
        }
    }
}
