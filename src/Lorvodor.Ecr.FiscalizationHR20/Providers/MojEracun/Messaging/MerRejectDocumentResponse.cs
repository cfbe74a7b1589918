/*
 * Two response types with identical members: a success flag, a fiscalization timestamp, encoded
 * XML, a trace id and a message, each named for a different document action.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerRejectDocumentResponse
    {
        public bool IsSuccess { get; set; }
        public string FiscalizationTimestamp { get; set; }
        public string EncodedXml { get; set; }
        public string TraceId { get; set; }
        public string Message { get; set; }
    }

    public class MerMarkAsPaidResponse
    {
        public bool IsSuccess { get; set; }
        public string FiscalizationTimestamp { get; set; }
        public string EncodedXml { get; set; }
        public string TraceId { get; set; }
        public string Message { get; set; }
    }
}
