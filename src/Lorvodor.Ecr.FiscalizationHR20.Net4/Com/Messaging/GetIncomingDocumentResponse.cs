/*
 * Result of fetching an incoming document for COM clients: success flag, errors, identifier,
 * status, the document XML in two string forms, the provider's raw exchange and extra key/value
 * data, all serializable with SerializeToJson.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging.GetIncomingDocumentResponse")]
    public class GetIncomingDocumentResponse
    {
        public bool Success { get; set; }
        public FiscalizationError[] Errors { get; set; }

        public string DocumentIdentifier { get; set; }
        public DocumentStatusEnum DocumentStatus { get; set; }
        public string DocumentXml { get; set; }
        public string OriginalDocumentXml { get; set; }

        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }
        public ComDictionary[] AdditionalData { get; set; }


        public GetIncomingDocumentResponse()
        {
            // Only the two arrays are set; DocumentXml, OriginalDocumentXml and the raw exchange
            // strings stay null until assigned, while DocumentStatus holds the enum's default
            // value.
            Errors = new FiscalizationError[0];
            AdditionalData = new ComDictionary[0];
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }


    }
}
