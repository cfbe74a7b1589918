namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model for changing incoming document status
    /// </summary>
    public class ChangeIncomingDocumentStatusResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Document identifier
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
