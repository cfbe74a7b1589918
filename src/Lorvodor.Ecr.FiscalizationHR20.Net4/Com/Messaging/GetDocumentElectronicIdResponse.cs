/*
 * Result of an electronic identifier lookup for COM clients: success flag, errors, the provider's
 * raw exchange, the identifiers found and extra key/value data, serializable with SerializeToJson.
 */
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging.GetDocumentElectronicIdResponse")]
    public class GetDocumentElectronicIdResponse
    {
        public bool Success { get; set; }
        public FiscalizationError[] Errors { get; set; }
        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }

        public string[] ElectronicIds { get; set; }
        public ComDictionary[] AdditionalData { get; set; }


        public GetDocumentElectronicIdResponse()
        {
            // ElectronicIds is not initialized here, so it reads and serializes as null until
            // assigned.
            Errors = new FiscalizationError[0];
            AdditionalData = new ComDictionary[0];
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }


    }
}
