namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request for receiving client to confirm to AOiS that document is successfully imported into the receiving business system
    /// </summary>
    public class NotifyImportRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Document id that is received in the problemResponse
        /// </summary>
        public string DocumentIdentifier { get; set; }
    }
}
