namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model for reporting an undelivered document
    /// </summary>
    public class ReportUndeliveredDocumentResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Status code from the service
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// Status description from the service
        /// </summary>
        public string StatusDescription { get; set; }
    }
}
