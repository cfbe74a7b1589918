/*
 * Returns the outbox query result: a success flag, errors, the listed documents as
 * OutboxDocumentListItem entries, the provider's raw request and response, and extra key-value
 * data, serialized by SerializeToJson.
 */
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    public class QueryOutboxResponse
    {
        public bool Success { get; set; }
        public FiscalizationError[] Errors { get; set; }
        public OutboxDocumentListItem[] Documents { get; set; }
        public string ProviderRawRequest { get; set; }
        public string ProviderRawResponse { get; set; }
        public ComDictionary[] AdditionalData { get; set; }

        /// <summary>
        /// Errors, Documents and AdditionalData begin as empty arrays, so readers of a fresh
        /// response see zero-length arrays instead of null.
        /// </summary>
        public QueryOutboxResponse()
        {
            Errors = new FiscalizationError[] { };
            Documents = new OutboxDocumentListItem[] { };
            AdditionalData = new ComDictionary[] { };
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
