namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model for marking an invoice as paid
    /// </summary>
    public class MarkInvoiceAsPaidResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Response document identifier
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
