namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model for sending outgoing document to Fina
    /// </summary>
    public class SendOutgoingDocumentResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Document identifier assigned by Fina (returned in Location header)
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
